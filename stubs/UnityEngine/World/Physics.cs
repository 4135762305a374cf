// Stand-in for the Unity engine's physics: rigid bodies integrate gravity, velocity and spin each fixed
// step; colliders only keep their settings (no collision detection: the host sends the contact messages).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
    }

    public class Rigidbody : Component
    {
        const float MaxAngularVelocity = 7f;
        static readonly List<Rigidbody> bodies = new List<Rigidbody>();

        public Vector3 velocity, angularVelocity;
        public Vector3 inertiaTensor = Vector3.one;
        public float mass = 1f, drag, angularDrag = 0.05f;
        public bool isKinematic, useGravity = true;
        public RigidbodyConstraints constraints;

        static Rigidbody()
        {
            EngineLoop.FixedStep += Step;
            EngineLoop.Resetting += () => bodies.Clear();
        }

        public Rigidbody() { bodies.Add(this); }

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        public bool freezeRotation
        {
            get { return (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation; }
            set { constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation; }
        }

        /// <summary>
        /// This moves the transform at once; Unity applies MovePosition during the next physics
        /// step.
        /// </summary>
        public void MovePosition(Vector3 p) { transform.position = p; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (!isKinematic) velocity += Change(force, mode, mass);
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.Force || mode == ForceMode.Impulse)
                torque = new Vector3(torque.x / inertiaTensor.x, torque.y / inertiaTensor.y, torque.z / inertiaTensor.z);
            if (!isKinematic) angularVelocity += Change(torque, mode, 1);
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - transform.position, force), mode);
        }

        static Vector3 Change(Vector3 f, ForceMode mode, float mass)
        {
            switch (mode)
            {
                case ForceMode.Impulse: return f / mass;
                case ForceMode.VelocityChange: return f;
                case ForceMode.Acceleration: return f * Time.fixedDeltaTime;
                default: return f * Time.fixedDeltaTime / mass;
            }
        }

        static Vector3 Free(Vector3 v, RigidbodyConstraints c, int shift)
        {
            int f = (int)c >> shift;
            return new Vector3((f & 2) != 0 ? 0 : v.x, (f & 4) != 0 ? 0 : v.y, (f & 8) != 0 ? 0 : v.z);
        }

        static void Step(float dt)
        {
            bodies.RemoveAll(b => !Object.IsAlive(b));
            foreach (Rigidbody b in bodies.ToArray())
            {
                if (b.isKinematic || !Object.IsAlive(b) || !b.gameObject.activeInHierarchy) continue;
                if (b.useGravity) b.velocity += Physics.gravity * dt;
                b.velocity = Free(b.velocity * MathF.Max(0, 1 - b.drag * dt), b.constraints, 0);
                b.transform.position += b.velocity * dt;
                Vector3 w = Free(b.angularVelocity * MathF.Max(0, 1 - b.angularDrag * dt), b.constraints, 3);
                if (w.magnitude > MaxAngularVelocity) w = w.normalized * MaxAngularVelocity;
                b.angularVelocity = w;
                if (w.sqrMagnitude > 0)
                    b.transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * b.transform.rotation;
            }
        }
    }

    public class Collider : Behaviour
    {
        public bool isTrigger;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
    }

    public class Collision
    {
        public Collision(Collider other) { collider = other; }

        public Collider collider { get; private set; }
        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { return collider.transform; } }
        /// <summary>
        /// This looks only on the collider's own object; Unity gives the attached body, which may
        /// sit on a parent object.
        /// </summary>
        public Rigidbody rigidbody { get { return collider.GetComponent<Rigidbody>(); } }
    }
}
