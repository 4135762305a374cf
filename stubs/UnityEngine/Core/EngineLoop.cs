// Stand-in for the Unity player's frame loop and Time: lifecycle messages by reflection, fixed steps,
// coroutines, Invoke, delayed Destroy; hooks for the other stand-ins and a Reset for a fresh application.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        internal static double timeD, unscaledD;
        internal static bool inFixed;
        static float dt, udt;

        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static float deltaTime { get { return inFixed ? fixedDeltaTime : dt; } }
        public static float unscaledDeltaTime { get { return udt; } }
        /// <summary>
        /// Inside FixedUpdate this still gives the frame's time here, while Unity returns
        /// Time.fixedTime there.
        /// </summary>
        public static float time { get { return (float)timeD; } }
        public static float unscaledTime { get { return (float)unscaledD; } }
        /// <summary>
        /// Follows the simulated clock here, so it moves only as frames run, unlike Unity's real
        /// clock.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)unscaledD; } }
        public static int frameCount { get; private set; }

        internal static void Advance(double d)
        {
            frameCount++;
            udt = (float)d;
            dt = udt * timeScale;
            timeD += dt;
            unscaledD += d;
        }

        internal static void Reset()
        {
            timeD = unscaledD = 0;
            dt = udt = 0;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }

    public static class EngineLoop
    {
        sealed class Pending { public Object target; public string method; public double at; }

        /// <summary>
        /// Each frame lasts exactly 1/60 s of unscaled time, where Unity measures real frame times;
        /// at timeScale 1 and the default 0.02 s fixed step a frame therefore runs zero or one
        /// FixedUpdate.
        /// </summary>
        const double FrameTime = 1.0 / 60, Eps = 1e-5;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> active = new List<Component>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly List<Pending> invokes = new List<Pending>(), destroys = new List<Pending>();
        static readonly List<GameObject> deferred = new List<GameObject>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static int suspend;
        static double fixedAcc;

        public static event Action<float> FixedStep;
        public static event Action<float> LateTick;
        public static event Action Resetting;

        public static void RunSeconds(float seconds) { RunFrames((int)Math.Ceiling(seconds / FrameTime - 1e-4)); }
        public static void RunFrames(int count) { for (int i = 0; i < count; i++) Frame(); }

        // Marks a root GameObject as a prefab asset: in no scene (no messages, survives loads); Instantiate makes live copies.
        public static GameObject MakePrefab(GameObject go)
        {
            go.asset = true;
            TouchTree(go);
            return go;
        }

        public static void Reset()
        {
            Object.generation++;
            objects.Clear(); active.Clear(); routines.Clear(); invokes.Clear(); destroys.Clear(); deferred.Clear();
            suspend = 0;
            fixedAcc = 0;
            Time.Reset();
            Input.Reset();
            Random.Reset();
            Application.Reset();
            PlayerPrefs.Reset();
            SceneManager.Reset();
            Resetting?.Invoke();
        }

        static void Frame()
        {
            Time.Advance(FrameTime);
            Input.Apply();
            RunStarts();
            float step = Time.fixedDeltaTime;
            fixedAcc += Time.deltaTime;
            for (int n = 0; step > 0 && fixedAcc >= step - Eps; n++)
            {
                // Catch-up is capped by count here: the 51st fixed step in one frame drops the
                // remaining time; Unity caps it with Time.maximumDeltaTime instead.
                fixedAcc = n < 50 ? fixedAcc - step : 0;
                Time.inFixed = true;
                Each("FixedUpdate");
                Raise(FixedStep, step);
                Time.inFixed = false;
            }
            RunStarts();
            Each("Update");
            RunRoutines();
            RunInvokes();
            Each("LateUpdate");
            Raise(LateTick, Time.deltaTime);
            foreach (Pending p in destroys.ToArray())
                if (Time.timeD + Eps >= p.at) { destroys.Remove(p); DestroyNow(p.target); }
            SceneManager.FinishLoads();
            Input.Clear();
        }

        static void Raise(Action<float> ev, float arg)
        {
            if (ev == null) return;
            foreach (Action<float> a in ev.GetInvocationList())
                try { a(arg); } catch (Exception e) { Debug.LogException(e); }
        }

        static void RunStarts()
        {
            foreach (Component c in active.ToArray())
                if (c.live && !c.started) { c.started = true; Call(c, "Start"); }
        }

        static void Each(string message)
        {
            foreach (Component c in active.ToArray())
                if (c.live && c.started) Call(c, message);
        }

        // ---- messages ----

        internal static MethodInfo Find(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; found == null && t != null && t != typeof(Object); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= 1) { found = m; break; }
            return methods[(type, name)] = found;
        }

        // Calls a message like Unity: any access level, logs what it throws; a returned IEnumerator runs as a coroutine.
        internal static bool Call(object target, string name, object arg = null)
        {
            MethodInfo m = Find(target.GetType(), name);
            if (m == null) return false;
            try
            {
                object r = m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
                if (r is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (Exception e) { Debug.LogException(e is TargetInvocationException t ? t.InnerException : e); }
            return true;
        }

        internal static void Broadcast(string name, object arg)
        {
            foreach (GameObject g in objects.ToArray())
                if (Object.IsAlive(g) && g.activeInHierarchy)
                    foreach (Component c in g.components.ToArray()) Call(c, name, arg);
        }

        internal static IEnumerable<Object> FindAll(Type t)
        {
            foreach (GameObject g in objects.ToArray())
                if (Object.IsAlive(g) && g.activeInHierarchy)
                {
                    if (t.IsInstanceOfType(g)) yield return g;
                    foreach (Component c in g.components.ToArray()) if (t.IsInstanceOfType(c)) yield return c;
                }
        }

        // ---- activation: Awake once when first active, OnEnable/OnDisable on every change ----

        internal static void Suspend() { suspend++; }
        internal static void Resume()
        {
            if (--suspend > 0) return;
            GameObject[] list = deferred.ToArray();
            deferred.Clear();
            foreach (GameObject g in list) Touch(g);
        }

        internal static void TouchTree(GameObject g)
        {
            Touch(g);
            foreach (Transform t in g.transform.children.ToArray()) TouchTree(t.gameObject);
        }

        internal static void Touch(GameObject g)
        {
            if (suspend > 0) { if (!deferred.Contains(g)) deferred.Add(g); return; }
            foreach (Component c in g.components.ToArray()) Sync(c);
        }

        static void Sync(Component c)
        {
            if (!Object.IsAlive(c)) return;
            GameObject g = c.gameObject;
            if (!c.awoken && g.activeInHierarchy) { c.awoken = true; Call(c, "Awake"); }
            bool live = Object.IsAlive(c) && g.activeInHierarchy && !(c is Behaviour b && !b.on);
            if (live != c.live)
            {
                c.live = live;
                if (live) active.Add(c); else active.Remove(c);
                Call(c, live ? "OnEnable" : "OnDisable");
            }
            if (!g.activeInHierarchy && c is MonoBehaviour m) m.StopAllCoroutines();
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object o, float delay) { destroys.Add(new Pending { target = o, at = Time.timeD + delay }); }

        internal static void DestroyNow(Object o)
        {
            if (!Object.IsAlive(o)) return;
            if (o is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
            var comps = new List<Component>();
            if (o is GameObject g)
            {
                var all = new List<GameObject>();
                Collect(g, all);
                foreach (GameObject x in all) comps.AddRange(x.components);
                foreach (Component c in comps) Disable(c);
                foreach (Component c in comps) if (c.awoken) Call(c, "OnDestroy");
                g.transform.Detach();
                foreach (GameObject x in all) { x.destroyed = true; objects.Remove(x); }
                foreach (Component c in comps) Kill(c);
                foreach (GameObject x in all) x.OnEngineDestroy();
            }
            else if (o is Component c)
            {
                Disable(c);
                if (c.awoken) Call(c, "OnDestroy");
                c.gameObject.components.Remove(c);
                Kill(c);
            }
            else { o.destroyed = true; o.OnEngineDestroy(); }
        }

        static void Collect(GameObject g, List<GameObject> all)
        {
            all.Add(g);
            foreach (Transform t in g.transform.children) Collect(t.gameObject, all);
        }

        static void Disable(Component c)
        {
            if (!c.live) return;
            c.live = false;
            active.Remove(c);
            Call(c, "OnDisable");
        }

        static void Kill(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour m) { m.StopAllCoroutines(); CancelInvokes(m, null); }
            c.OnEngineDestroy();
        }

        internal static void UnloadScene()
        {
            foreach (GameObject g in objects.ToArray())
                if (Object.IsAlive(g) && g.transform.parent is null && !g.keep && !g.asset) DestroyNow(g);
        }

        // ---- coroutines ----

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator e, string method)
        {
            if (e == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogWarning("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, root = e, method = method };
            co.stack.Push(e);
            owner.routines.Add(co);
            routines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.Stop(); return; }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count > 0) continue;
                    co.Stop();
                    foreach (Coroutine w in routines.ToArray()) if (!w.done && w.wait == co) Step(w);
                    return;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.wait = y;
                co.frame = Time.frameCount;
                if (y is WaitForSeconds s) co.until = Time.timeD + s.seconds;
                return;
            }
        }

        static bool Ready(Coroutine co)
        {
            if (Time.frameCount <= co.frame) return false;
            switch (co.wait)
            {
                case WaitForSeconds _: return Time.timeD + Eps >= co.until;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case Coroutine c: return c.done;
                case AsyncOperation a: return a.isDone;
                case WWW w: return w.isDone;
                default: return true;
            }
        }

        static void RunRoutines()
        {
            foreach (Coroutine co in routines.ToArray())
            {
                if (co.done) continue;
                bool ready;
                try { ready = Ready(co); }
                catch (Exception e) { Debug.LogException(e); co.Stop(); continue; }
                if (ready) Step(co);
            }
            routines.RemoveAll(c => c.done);
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour target, string method, float delay)
        {
            invokes.Add(new Pending { target = target, method = method, at = Time.timeD + delay });
        }
        internal static void CancelInvokes(MonoBehaviour target, string method)
        {
            invokes.RemoveAll(p => p.target == (object)target && (method == null || p.method == method));
        }
        internal static bool IsInvoking(MonoBehaviour target, string method)
        {
            return invokes.Exists(p => p.target == (object)target && p.method == method);
        }

        static void RunInvokes()
        {
            foreach (Pending p in invokes.ToArray())
                if (Time.timeD + Eps >= p.at && invokes.Remove(p) && Object.IsAlive(p.target) && !Call(p.target, p.method))
                    Debug.LogError("Trying to Invoke method: " + p.target.GetType().Name + "." + p.method + " couldn't be called.");
        }
    }
}
