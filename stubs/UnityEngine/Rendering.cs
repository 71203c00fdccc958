// Stand-in for the Unity engine's rendering objects: shaders and materials that keep the values set on them,
// renderers, meshes, lights and cameras (with real projection math), trails, gradients, cursor and quality
// settings. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum LightShadowResolution { FromQualitySettings = -1, Low = 0, Medium = 1, High = 2, VeryHigh = 3 }
}

namespace UnityEngine
{
    /// <summary>A named placeholder; global shader values are kept.</summary>
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Found = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly Dictionary<int, Vector4> s_Globals = new Dictionary<int, Vector4>();

        public static Shader Find(string name)
        {
            if (name == null) return null;
            // Any name yields a shader here: one is made on first request and reused afterwards.
            // Unity's Shader.Find returns null for a name it cannot find.
            if (!s_Found.TryGetValue(name, out Shader s) || s == null) s_Found[name] = s = new Shader { name = name };
            return s;
        }

        public static int PropertyToID(string name)
        {
            if (!s_Ids.TryGetValue(name, out int id)) s_Ids[name] = id = s_Ids.Count + 1;
            return id;
        }

        public static void SetGlobalFloat(string name, float value) { SetGlobalFloat(PropertyToID(name), value); }
        public static void SetGlobalFloat(int nameID, float value) { s_Globals[nameID] = new Vector4(value, 0f, 0f, 0f); }
        public static float GetGlobalFloat(string name) { return s_Globals.TryGetValue(PropertyToID(name), out Vector4 v) ? v.x : 0f; }
        public static void SetGlobalColor(string name, Color value) { SetGlobalColor(PropertyToID(name), value); }
        public static void SetGlobalColor(int nameID, Color value) { s_Globals[nameID] = value; }
        public static Color GetGlobalColor(string name) { return s_Globals.TryGetValue(PropertyToID(name), out Vector4 v) ? (Color)v : default(Color); }
    }

    /// <summary>Keeps every value set on it, by property name or Shader.PropertyToID id.</summary>
    public class Material : Object
    {
        Dictionary<int, object> m_Values = new Dictionary<int, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_Values = new Dictionary<int, object>(source.m_Values);
        }
        internal override void AfterClone() { m_Values = new Dictionary<int, object>(m_Values); }

        public Shader shader { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        static int Id(string name) { return Shader.PropertyToID(name); }
        /// <summary>
        /// An id that was never set, or that holds a value of another type, reads as the given
        /// fallback (zero or null). In Unity a new material starts with its shader's default values
        /// instead.
        /// </summary>
        T Get<T>(int id, T otherwise) { return m_Values.TryGetValue(id, out object v) && v is T t ? t : otherwise; }

        public bool HasProperty(string name) { return HasProperty(Id(name)); }
        /// <summary>
        /// This is true only once a value has been set under that id. Unity answers from the
        /// shader's declared properties, so a fresh material can report true there and false here.
        /// </summary>
        public bool HasProperty(int nameID) { return m_Values.ContainsKey(nameID); }

        public void SetFloat(string name, float value) { SetFloat(Id(name), value); }
        public void SetFloat(int nameID, float value) { m_Values[nameID] = value; }
        public float GetFloat(string name) { return GetFloat(Id(name)); }
        public float GetFloat(int nameID) { return Get(nameID, 0f); }

        public void SetColor(string name, Color value) { SetColor(Id(name), value); }
        public void SetColor(int nameID, Color value) { m_Values[nameID] = (Vector4)value; }
        public Color GetColor(string name) { return GetColor(Id(name)); }
        public Color GetColor(int nameID) { return Get(nameID, Vector4.zero); }

        public void SetVector(string name, Vector4 value) { SetVector(Id(name), value); }
        public void SetVector(int nameID, Vector4 value) { m_Values[nameID] = value; }
        public Vector4 GetVector(string name) { return GetVector(Id(name)); }
        public Vector4 GetVector(int nameID) { return Get(nameID, Vector4.zero); }

        public void SetTexture(string name, Texture value) { SetTexture(Id(name), value); }
        public void SetTexture(int nameID, Texture value) { m_Values[nameID] = value; }
        public Texture GetTexture(string name) { return GetTexture(Id(name)); }
        public Texture GetTexture(int nameID) { return Get<Texture>(nameID, null); }

        // Scale and offset are kept together, as the engine's <name>_ST vector (scale xy, offset zw).
        public void SetTextureScale(string name, Vector2 value)
        {
            Vector4 st = Get(Id(name + "_ST"), new Vector4(1f, 1f, 0f, 0f));
            m_Values[Id(name + "_ST")] = new Vector4(value.x, value.y, st.z, st.w);
        }
        public Vector2 GetTextureScale(string name) { return Get(Id(name + "_ST"), new Vector4(1f, 1f, 0f, 0f)); }
    }

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        bool m_Instanced;

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }
        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }
        /// <summary>This renderer's own copy of its first material, made on first use as the engine does.</summary>
        public Material material { get { OwnCopies(); return sharedMaterial; } set { sharedMaterial = value; m_Instanced = true; } }
        public Material[] materials { get { OwnCopies(); return sharedMaterials; } set { sharedMaterials = value; m_Instanced = true; } }

        void OwnCopies()
        {
            if (m_Instanced) return;
            m_Instanced = true;
            for (int i = 0; i < m_Materials.Length; i++)
                if (m_Materials[i] != null) m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
        }

        /// <summary>The world box around what it draws; a point at its position when it has no mesh.</summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                MeshFilter f = GetComponent<MeshFilter>();
                if (f == null || f.sharedMesh == null) return base.bounds;
                Bounds b = f.sharedMesh.bounds;
                return Collider.WorldBounds(transform, b.center, b.size);
            }
        }
    }

    public class ParticleSystemRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector2[] m_Uv = new Vector2[0];
        int[] m_Triangles = new int[0];

        /// <summary>Setting the vertices recalculates the bounds, as the engine does.</summary>
        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])value.Clone(); RecalculateBounds(); } }
        public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = (Vector3[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])m_Uv.Clone(); } set { m_Uv = (Vector2[])value.Clone(); } }
        public int[] triangles { get { return (int[])m_Triangles.Clone(); } set { m_Triangles = (int[])value.Clone(); } }
        public Bounds bounds { get; set; }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = default(Bounds); return; }
            Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (Vector3 v in m_Vertices) b.Encapsulate(v);
            bounds = b;
        }

        /// <summary>Each vertex gets the normalized sum of its triangles' (area-weighted) normals.</summary>
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                n[a] += face;
                n[b] += face;
                n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        internal static Mesh Cube()
        {
            Mesh m = new Mesh { name = "Cube" };
            List<Vector3> v = new List<Vector3>();
            List<int> t = new List<int>();
            for (int axis = 0; axis < 3; axis++)
            {
                for (int side = -1; side <= 1; side += 2)
                {
                    Vector3 n = Vector3.zero, u = Vector3.zero, w = Vector3.zero;
                    n[axis] = side;
                    u[(axis + 1) % 3] = 1f;
                    w[(axis + 2) % 3] = side;
                    int start = v.Count;
                    v.Add((n - u - w) * 0.5f);
                    v.Add((n + u - w) * 0.5f);
                    v.Add((n + u + w) * 0.5f);
                    v.Add((n - u + w) * 0.5f);
                    t.AddRange(new[] { start, start + 1, start + 2, start, start + 2, start + 3 });
                }
            }
            m.vertices = v.ToArray();
            m.triangles = t.ToArray();
            m.RecalculateNormals();
            return m;
        }
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3, Disc = 4 }
    public enum LightShadows { None, Hard, Soft }

    public sealed class Flare : Object { }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public LightShadows shadows { get; set; }
        public float shadowNearPlane { get; set; } = 0.2f;
        public LightShadowResolution shadowResolution { get; set; } = LightShadowResolution.FromQualitySettings;
        public Flare flare { get; set; }
    }

    /// <summary>A perspective camera looking along its transform's forward axis.</summary>
    public class Camera : Behaviour
    {
        internal static readonly List<Camera> s_All = new List<Camera>();
        Rect m_Rect = new Rect(0f, 0f, 1f, 1f);

        public Camera() { s_All.Add(this); }
        internal override void AfterClone() { s_All.Add(this); }
        internal override void OnDestroyInternal()
        {
            base.OnDestroyInternal();
            s_All.Remove(this);
        }

        /// <summary>The first enabled camera tagged MainCamera, else null.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in s_All)
                    if (!c.m_Destroyed && c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public RenderTexture targetTexture { get; set; }
        public bool forceIntoRenderTexture { get; set; }

        /// <summary>The viewport, normalized to the target (screen or texture); values are clamped to 0..1.</summary>
        public Rect rect
        {
            get { return m_Rect; }
            set
            {
                float x = Mathf.Clamp01(value.x), y = Mathf.Clamp01(value.y);
                m_Rect = new Rect(x, y, Mathf.Clamp(value.width, 0f, 1f - x), Mathf.Clamp(value.height, 0f, 1f - y));
            }
        }
        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(m_Rect.x * w, m_Rect.y * h, m_Rect.width * w, m_Rect.height * h);
            }
        }
        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }
        public float aspect { get { Rect r = pixelRect; return r.height > 0f ? r.width / r.height : 1f; } }

        float HalfHeight { get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

        /// <summary>Screen pixels (origin bottom left), z = distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Rect r = pixelRect;
            float h = HalfHeight;
            float x = local.x / (local.z * h * aspect), y = local.y / (local.z * h);
            return new Vector3(r.x + (x + 1f) * 0.5f * r.width, r.y + (y + 1f) * 0.5f * r.height, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Rect r = pixelRect;
            float h = HalfHeight;
            float x = (position.x - r.x) / r.width * 2f - 1f, y = (position.y - r.y) / r.height * 2f - 1f;
            Vector3 local = new Vector3(x * h * aspect * position.z, y * h * position.z, position.z);
            return transform.position + transform.rotation * local;
        }

        /// <summary>From the near plane through the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane));
            return new Ray(origin, origin - transform.position);
        }
    }

    public enum LineTextureMode { Stretch, Tile, DistributePerSegment, RepeatPerSegment, Static }
    public enum LineAlignment { View, TransformZ }

    /// <summary>Keeps its settings; it records no trail points.</summary>
    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Gradient colorGradient { get; set; } = new Gradient();
        public LineTextureMode textureMode { get; set; }
        public LineAlignment alignment { get; set; }
        public void Clear() { }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    /// <summary>Colour and alpha keys, blended linearly by time.</summary>
    public class Gradient
    {
        GradientColorKey[] m_Colors = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] m_Alphas = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_Colors = (GradientColorKey[])colorKeys.Clone();
            m_Alphas = (GradientAlphaKey[])alphaKeys.Clone();
            Array.Sort(m_Colors, (a, b) => a.time.CompareTo(b.time));
            Array.Sort(m_Alphas, (a, b) => a.time.CompareTo(b.time));
        }

        static Vector4 Blend(float[] times, Vector4[] values, float t)
        {
            if (values.Length == 0) return Vector4.one;
            if (t <= times[0]) return values[0];
            for (int i = 1; i < times.Length; i++)
                if (t <= times[i]) return Vector4.Lerp(values[i - 1], values[i], Mathf.InverseLerp(times[i - 1], times[i], t));
            return values[values.Length - 1];
        }

        public Color Evaluate(float time)
        {
            Vector4 c = Blend(Array.ConvertAll(m_Colors, k => k.time), Array.ConvertAll(m_Colors, k => (Vector4)k.color), time);
            Vector4 a = Blend(Array.ConvertAll(m_Alphas, k => k.time), Array.ConvertAll(m_Alphas, k => new Vector4(k.alpha, 0f, 0f, 0f)), time);
            return new Color(c.x, c.y, c.z, a.x);
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class QualitySettings
    {
        static int s_Level = 5;
        public static string[] names { get { return new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" }; } }
        public static int GetQualityLevel() { return s_Level; }
        /// <summary>
        /// applyExpensiveChanges is ignored and only the level is stored. Unity uses it to choose
        /// whether costly changes, such as anti-aliasing, are applied at once.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { s_Level = Mathf.Clamp(index, 0, names.Length - 1); }
    }
}
