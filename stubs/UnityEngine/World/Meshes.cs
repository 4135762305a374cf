// Stand-in for the Unity engine's Mesh, MeshFilter and renderers (data only; nothing is drawn).
namespace UnityEngine
{
    public class Mesh : Object
    {
        /// <summary>
        /// The vertex array is a public field here, so changing its elements changes the mesh;
        /// Unity's vertices property hands out a copy.
        /// </summary>
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];
        public Bounds bounds;

        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            Vector3 min = vertices[0], max = vertices[0];
            foreach (Vector3 v in vertices)
            {
                min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
                max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
            }
            bounds.SetMinMax(min, max);
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// This gives the shared mesh itself; Unity copies it for this filter on first read.
        /// </summary>
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public class Renderer : Behaviour
    {
        public Material sharedMaterial;

        // Like Unity, the first read of material gives this renderer its own copy of the shared one.
        public Material material
        {
            get
            {
                if (sharedMaterial != null && sharedMaterial.instanceOf != this)
                    sharedMaterial = new Material(sharedMaterial) { instanceOf = this };
                return sharedMaterial;
            }
            set { sharedMaterial = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX, flipY;
    }
}
