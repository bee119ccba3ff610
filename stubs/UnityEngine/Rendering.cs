// Stand-in for the Unity engine: cameras, lights, renderers, materials, meshes, sprites and textures. It keeps values and draws nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public static Camera main => Object.FindObjectsByType<Camera>(FindObjectsSortMode.None).FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
        float Aspect => (float)Screen.width / Screen.height;
        float TanHalf => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 l = transform.InverseTransformDirection(p - transform.position);
            if (Mathf.Abs(l.z) < 1E-6f) l.z = 1E-6f;
            float nx = l.x / (l.z * TanHalf * Aspect), ny = l.y / (l.z * TanHalf);
            return new Vector3((nx + 1f) * 0.5f * Screen.width, (ny + 1f) * 0.5f * Screen.height, l.z);
        }
        public Ray ViewportPointToRay(Vector3 v)
        {
            var d = new Vector3((v.x * 2f - 1f) * TanHalf * Aspect, (v.y * 2f - 1f) * TanHalf, 1f);
            return new Ray(transform.position, transform.TransformDirection(d));
        }
        public Ray ScreenPointToRay(Vector3 s) => ViewportPointToRay(new Vector3(s.x / Screen.width, s.y / Screen.height, 0f));
    }

    public enum LightType { Spot, Directional, Point, Area }
    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public Color color { get; set; } = Color.white;
        public LightType type { get; set; } = LightType.Point;
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();
        /// <summary>
        /// Any name yields a shader here, created and cached on first request so the same name
        /// returns the same instance; Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string n) { if (!known.TryGetValue(n, out var s)) known[n] = s = new Shader { name = n }; return s; }
    }

    public class Material : Object
    {
        Dictionary<string, object> props = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public Material(Shader s) { shader = s; name = s?.name ?? ""; props["_Color"] = Color.white; props["_BaseColor"] = Color.white; }
        public Material(Material m) { shader = m.shader; name = m.name; foreach (var kv in m.props) props[kv.Key] = kv.Value; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        /// <summary>
        /// Every new material gets white _Color and _BaseColor whatever its shader, whereas in
        /// Unity the shader decides which properties exist.
        /// </summary>
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        /// <summary>
        /// True for _MainTex and _EmissionColor on every material, and otherwise for any name ever
        /// set; Unity answers from the shader's property list.
        /// </summary>
        public bool HasProperty(string n) => props.ContainsKey(n) || n == "_MainTex" || n == "_EmissionColor";
        public void SetColor(string n, Color c) => props[n] = c;
        public Color GetColor(string n) => props.TryGetValue(n, out var v) && v is Color c ? c : Color.clear;
    }

    public class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public void SetColor(string n, Color c) => props[n] = c;
        public Color GetColor(string n) => props.TryGetValue(n, out var v) && v is Color c ? c : Color.clear;
        public void Clear() => props.Clear();
        internal void CopyTo(MaterialPropertyBlock o) { o.props.Clear(); foreach (var kv in props) o.props[kv.Key] = kv.Value; }
    }

    public class Renderer : Component
    {
        [NonSerialized] bool on = true;
        Material[] shared = new Material[0];
        [NonSerialized] Material[] instances;
        readonly MaterialPropertyBlock block = new MaterialPropertyBlock();
        public bool enabled { get => on; set => on = value; }
        public Material sharedMaterial { get => shared.FirstOrDefault(); set { shared = new[] { value }; instances = null; } }
        public Material[] sharedMaterials { get => shared.ToArray(); set { shared = value.ToArray(); instances = null; } }
        public Material material
        {
            get { var m = materials; return m.Length > 0 ? m[0] : null; }
            set { sharedMaterial = value; instances = new[] { value }; }
        }
        public Material[] materials
        {
            get
            {
                if (instances == null || instances.Length != shared.Length)
                    instances = shared.Select(s => s == null ? null : new Material(s) { name = s.name + " (Instance)" }).ToArray();
                shared = instances.ToArray();
                return instances.ToArray();
            }
            set { shared = value.ToArray(); instances = value.ToArray(); }
        }
        public void SetPropertyBlock(MaterialPropertyBlock p) => p.CopyTo(block);
        public void GetPropertyBlock(MaterialPropertyBlock p) => block.CopyTo(p);
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[2];
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public bool useWorldSpace { get; set; } = true;
        public Gradient colorGradient { get; set; } = new Gradient();
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public void SetPosition(int i, Vector3 p) => points[i] = p;
    }

    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        List<int[]> subMeshes = new List<int[]> { new int[0] };
        public Vector3[] vertices { get => verts.ToArray(); set { verts = value.ToArray(); RecalculateBounds(); } }
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        /// <summary>
        /// Fixed at true, while in Unity an imported mesh is unreadable when its import settings
        /// turn read/write off.
        /// </summary>
        public bool isReadable => true;
        public int[] triangles { get => subMeshes.SelectMany(s => s).ToArray(); set { subMeshes.Clear(); subMeshes.Add(value.ToArray()); } }
        public int subMeshCount
        {
            get => subMeshes.Count;
            set { while (subMeshes.Count < value) subMeshes.Add(new int[0]); while (subMeshes.Count > value) subMeshes.RemoveAt(subMeshes.Count - 1); }
        }
        public Bounds bounds { get; set; }
        public void SetTriangles(int[] t, int sub) { subMeshCount = Mathf.Max(subMeshCount, sub + 1); subMeshes[sub] = t.ToArray(); }
        public void SetTriangles(List<int> t, int sub) => SetTriangles(t.ToArray(), sub);
        public int[] GetTriangles(int sub) => subMeshes[sub].ToArray();
        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            var b = new Bounds(verts[0], Vector3.zero); foreach (var v in verts) b.Encapsulate(v); bounds = b;
        }

        internal static Mesh Primitive(PrimitiveType type)
        {
            // A unit cube of 24 vertices (4 a face) stands for every primitive's mesh.
            var m = new Mesh { name = type.ToString() };
            var v = new List<Vector3>(); var n = new List<Vector3>(); var tri = new List<int>(); var uvs = new List<Vector2>();
            foreach (var f in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back })
            {
                Vector3 u = Mathf.Abs(f.y) > 0.5f ? Vector3.right : Vector3.up, w = Vector3.Cross(f, u);
                int s = v.Count;
                foreach (var (a, b) in new[] { (-1, -1), (1, -1), (1, 1), (-1, 1) })
                { v.Add((f + u * a + w * b) * 0.5f); n.Add(f); uvs.Add(new Vector2((a + 1) / 2, (b + 1) / 2)); }
                tri.AddRange(new[] { s, s + 2, s + 1, s, s + 3, s + 2 });
            }
            m.vertices = v.ToArray(); m.normals = n.ToArray(); m.uv = uvs.ToArray(); m.triangles = tri.ToArray();
            return m;
        }
    }

    public class MeshFilter : Component
    {
        [NonSerialized] Mesh instance;
        public Mesh sharedMesh { get; set; }
        public Mesh mesh
        {
            get
            {
                if (instance == null && sharedMesh != null)
                {
                    var s = sharedMesh;
                    instance = new Mesh { name = s.name + " Instance", vertices = s.vertices, normals = s.normals, uv = s.uv, subMeshCount = s.subMeshCount };
                    for (int i = 0; i < s.subMeshCount; i++) instance.SetTriangles(s.GetTriangles(i), i);
                    sharedMesh = instance;
                }
                return instance;
            }
            set { instance = value; sharedMesh = value; }
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>
        /// The pivot argument is dropped here, while Unity keeps it on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D t, Rect r, Vector2 pivot) => new Sprite { texture = t, rect = r, name = t?.name ?? "" };
    }

    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawTexture(Rect r, Texture t) { }
        public static void DrawTexture(Rect r, Texture t, ScaleMode m) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 a, Vector3 b) { }
        public static void DrawRay(Vector3 a, Vector3 d) { }
        public static void DrawSphere(Vector3 c, float r) { }
        public static void DrawWireSphere(Vector3 c, float r) { }
        public static void DrawCube(Vector3 c, Vector3 s) { }
        public static void DrawWireCube(Vector3 c, Vector3 s) { }
        public static void DrawIcon(Vector3 c, string n, bool scale = true) { }
    }
}
