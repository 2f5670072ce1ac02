// Stand-in for UnityEngine (Unity engine): renderers, meshes, materials, shaders and other scene parts. Plain: keeps values, draws nothing. Not Unity's code.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material m_Material, m_Instance;

        public bool enabled { get; set; } = true;
        public bool receiveShadows { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public Transform probeAnchor { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName
        {
            get { return SortingLayer.IDToName(sortingLayerID); }
            set { sortingLayerID = SortingLayer.NameToID(value); }
        }
        public int sortingOrder { get; set; }
        public Material sharedMaterial { get { return m_Material; } set { m_Material = value; } }

        // As Unity: reading `material` gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (m_Material == null) m_Material = m_Instance = new Material();
                if (m_Material != m_Instance) m_Material = m_Instance = new Material(m_Material);
                return m_Material;
            }
            set { m_Material = value; }
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] m_Positions = { Vector3.zero, Vector3.forward };

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public int numCapVertices { get; set; }
        public bool generateLightingData { get; set; }
        public int positionCount
        {
            get { return m_Positions.Length; }
            set { System.Array.Resize(ref m_Positions, Mathf.Max(0, value)); }
        }
        public void SetPosition(int index, Vector3 position)
        {
            if (index >= 0 && index < m_Positions.Length) m_Positions[index] = position;
            else Debug.LogError("LineRenderer.SetPosition index out of bounds!");
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh
        {
            // This returns the shared mesh itself and creates a new one only when none is set;
            // Unity's mesh getter gives the filter its own copy of the shared mesh.
            get { return sharedMesh ?? (sharedMesh = new Mesh()); }
            set { sharedMesh = value; }
        }
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0], m_Normals = new Vector3[0];
        Vector2[] m_Uv = new Vector2[0];
        int[] m_Triangles = new int[0];

        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])value.Clone(); } }
        public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = (Vector3[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])m_Uv.Clone(); } set { m_Uv = (Vector2[])value.Clone(); } }
        public int[] triangles { get { return (int[])m_Triangles.Clone(); } set { m_Triangles = (int[])value.Clone(); } }
        public Bounds bounds { get; set; }

        /// <summary>
        /// The submesh argument is ignored, and all triangles come back; Unity returns only the
        /// triangles of that submesh.
        /// </summary>
        public int[] GetTriangles(int submesh) { return triangles; }

        // Area-weighted face normals summed per vertex (front faces wind clockwise).
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                n[a] += face; n[b] += face; n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = new Bounds(); return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
                max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public class Material : Object
    {
        readonly Dictionary<int, object> m_Props = new Dictionary<int, object>();
        readonly Dictionary<int, Vector4> m_ScaleOffset = new Dictionary<int, Vector4>();
        static readonly int s_Color = Shader.PropertyToID("_Color"), s_MainTex = Shader.PropertyToID("_MainTex");

        public Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            m_Props = new Dictionary<int, object>(source.m_Props);
            m_ScaleOffset = new Dictionary<int, Vector4>(source.m_ScaleOffset);
        }

        public Shader shader { get; set; }
        public Color color { get { return GetColor(s_Color); } set { SetColor(s_Color, value); } }
        public Texture mainTexture { get { return GetTexture(s_MainTex); } set { SetTexture(s_MainTex, value); } }
        public Vector2 mainTextureScale
        {
            get { Vector4 st = ScaleOffset(s_MainTex); return new Vector2(st.x, st.y); }
            set { Vector4 st = ScaleOffset(s_MainTex); m_ScaleOffset[s_MainTex] = new Vector4(value.x, value.y, st.z, st.w); }
        }
        public Vector2 mainTextureOffset
        {
            get { Vector4 st = ScaleOffset(s_MainTex); return new Vector2(st.z, st.w); }
            set { Vector4 st = ScaleOffset(s_MainTex); m_ScaleOffset[s_MainTex] = new Vector4(st.x, st.y, value.x, value.y); }
        }

        Vector4 ScaleOffset(int id) { Vector4 st; return m_ScaleOffset.TryGetValue(id, out st) ? st : new Vector4(1f, 1f, 0f, 0f); }
        object Get(int id) { object v; m_Props.TryGetValue(id, out v); return v; }
        Color GetColor(int id) { object v = Get(id); return v is Color c ? c : v is Vector4 w ? new Color(w.x, w.y, w.z, w.w) : Color.white; }
        Texture GetTexture(int id) { return Get(id) as Texture; }

        public bool HasProperty(string name) { int id = Shader.PropertyToID(name); return m_Props.ContainsKey(id) || m_ScaleOffset.ContainsKey(id); }
        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { m_Props[nameID] = value; }
        public void SetFloat(string name, float value) { m_Props[Shader.PropertyToID(name)] = value; }
        public float GetFloat(string name) { object v = Get(Shader.PropertyToID(name)); return v is float f ? f : 0f; }
        public void SetVector(string name, Vector4 value) { m_Props[Shader.PropertyToID(name)] = value; }
        public Vector4 GetVector(string name)
        {
            object v = Get(Shader.PropertyToID(name));
            return v is Vector4 w ? w : v is Color c ? new Vector4(c.r, c.g, c.b, c.a) : Vector4.zero;
        }
        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { m_Props[nameID] = value; }
        public void SetTextureScale(string name, Vector2 value)
        {
            int id = Shader.PropertyToID(name);
            Vector4 st = ScaleOffset(id);
            m_ScaleOffset[id] = new Vector4(value.x, value.y, st.z, st.w);
        }
        /// <summary>
        /// This returns true without activating anything; Unity's SetPass activates the given
        /// shader pass for the draw calls that follow.
        /// </summary>
        public bool SetPass(int pass) { return true; }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly HashSet<string> s_Keywords = new HashSet<string>();

        /// <summary>
        /// A new Shader is made for any name here; Unity's Shader.Find returns null when no shader
        /// has that name.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
        public static int PropertyToID(string name)
        {
            int id;
            if (!s_Ids.TryGetValue(name, out id)) s_Ids[name] = id = s_Ids.Count + 1;
            return id;
        }
        public static void EnableKeyword(string keyword) { s_Keywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { s_Keywords.Remove(keyword); }
        internal static readonly Dictionary<string, Color> GlobalColors = new Dictionary<string, Color>();
        public static void SetGlobalColor(string name, Color value) { GlobalColors[name] = value; }
    }

    public sealed class ShaderVariantCollection : Object
    {
        /// <summary>
        /// This is always false here; Unity reports true once the collection's variants have been
        /// warmed up.
        /// </summary>
        public bool isWarmedUp { get { return false; } }
    }

    public struct SortingLayer
    {
        static readonly List<string> s_Names = new List<string> { "Default" };

        /// <summary>
        /// A name that is not yet known is added as a new layer, and its list index becomes its ID;
        /// in Unity, sorting layers come only from the project settings.
        /// </summary>
        public static int NameToID(string name)
        {
            int i = s_Names.IndexOf(name);
            if (i < 0) { i = s_Names.Count; s_Names.Add(name); }
            return i;
        }
        internal static string IDToName(int id) { return id >= 0 && id < s_Names.Count ? s_Names[id] : ""; }
    }

    public sealed class Sprite : Object { }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
    }

    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public sealed class OcclusionPortal : Component
    {
        public bool open { get; set; } = true;
    }

    public sealed class Canvas : Behaviour { }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}
