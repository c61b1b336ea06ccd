// Stand-in for the Unity engine (UnityEngine): state only, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        BGRA32 = 14
    }

    public enum FogMode
    {
        Linear = 1,
        Exponential = 2,
        ExponentialSquared = 3
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        internal Shader()
        {
        }

        public static Shader Find(string name)
        {
            // Unity returns null when no shader has this name and gives the same object on
            // repeated calls; here any name, even an unknown one, yields a new Shader carrying it
            // on every call.
            return new Shader { name = name };
        }

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                int id;
                if (!ids.TryGetValue(name, out id))
                {
                    // Ids start at 1 and count up in order of first request, so an id depends on
                    // call order; Unity's ids follow no such sequence.
                    id = ids.Count + 1;
                    ids[name] = id;
                }
                return id;
            }
        }
    }

    // Properties are kept by id, whatever the shader; a blank material has every property the code asks for.
    public class Material : Object
    {
        private Dictionary<int, object> m_Properties = new Dictionary<int, object>();
        private static readonly int MainTexId = Shader.PropertyToID("_MainTex");

        internal Material()
        {
            shader = new Shader { name = "Standard" };
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            m_Properties = new Dictionary<int, object>(source.m_Properties);
            renderQueue = source.renderQueue;
            name = source.name;
        }

        internal override void OnCloned()
        {
            m_Properties = new Dictionary<int, object>(m_Properties);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        public Texture mainTexture
        {
            get { return GetTexture(MainTexId); }
            set { SetTexture(MainTexId, value); }
        }

        private T Get<T>(int id, T fallback)
        {
            object v;
            return m_Properties.TryGetValue(id, out v) && v is T ? (T)v : fallback;
        }

        public bool HasProperty(string name) { return true; }
        public bool HasProperty(int nameID) { return true; }
        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { m_Properties[nameID] = value; }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return Get(nameID, Color.white); }
        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { m_Properties[nameID] = value; }
        public void SetInt(string name, int value) { SetInt(Shader.PropertyToID(name), value); }
        public void SetInt(int nameID, int value) { m_Properties[nameID] = value; }
        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { m_Properties[nameID] = value; }
        public Texture GetTexture(int nameID) { return Get<Texture>(nameID, null); }
        /// <summary>
        /// Unity prepares this pass for drawing and can return false; here nothing is set up and
        /// every call gives true.
        /// </summary>
        public bool SetPass(int pass) { return true; }
    }

    public class Texture : Object
    {
        internal int m_Width = 2;
        internal int m_Height = 2;

        internal Texture()
        {
        }

        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        private byte[] m_Data;

        internal Texture2D()
        {
        }

        public Texture2D(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }

        /// <summary>
        /// mipChain is ignored: Unity builds mip levels when it is true, but this stub keeps none.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : this(width, height)
        {
            format = textureFormat;
        }

        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;

        // Reads the size from a PNG or JPEG header; the pixels themselves are kept as given.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24)
            {
                return false;
            }
            if (data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47)
            {
                m_Width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                m_Height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
                m_Data = data;
                return true;
            }
            if (data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < data.Length)
                {
                    if (data[i] != 0xFF)
                    {
                        i++;
                        continue;
                    }
                    byte marker = data[i + 1];
                    int length = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        m_Height = (data[i + 5] << 8) | data[i + 6];
                        m_Width = (data[i + 7] << 8) | data[i + 8];
                        m_Data = data;
                        return true;
                    }
                    i += 2 + length;
                }
            }
            return false;
        }
    }

    public class Sprite : Object
    {
        internal Sprite()
        {
            rect = new Rect(0f, 0f, 100f, 100f);
            pivot = new Vector2(50f, 50f);
            pixelsPerUnit = 100f;
        }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
                name = texture == null ? "" : texture.name
            };
        }
    }

    public class TextAsset : Object
    {
        private readonly string m_Text;

        public TextAsset()
            : this("")
        {
        }

        public TextAsset(string text)
        {
            m_Text = text ?? "";
        }

        public string text { get { return m_Text; } }

        public override string ToString()
        {
            return m_Text;
        }
    }

    public class Renderer : Component
    {
        private Material m_SharedMaterial;
        private Material m_Instance;

        public bool enabled { get; set; } = true;
        public string sortingLayerName { get; set; } = "Default";

        public Material sharedMaterial
        {
            get
            {
                return m_SharedMaterial;
            }
            set
            {
                m_SharedMaterial = value;
                m_Instance = null;
            }
        }

        // The first read makes this renderer its own copy of the shared material, as Unity does.
        public Material material
        {
            get
            {
                if (m_Instance == null)
                {
                    m_Instance = m_SharedMaterial == null ? new Material() : new Material(m_SharedMaterial);
                    m_SharedMaterial = m_Instance;
                }
                return m_Instance;
            }
            set
            {
                m_SharedMaterial = value;
                m_Instance = value;
            }
        }

        internal override void OnCloned()
        {
            m_Instance = null;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = new Vector3[2];

        public bool useWorldSpace { get; set; } = true;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float widthMultiplier { get; set; } = 1f;

        public int positionCount
        {
            get
            {
                return m_Positions.Length;
            }
            set
            {
                Vector3[] resized = new Vector3[Math.Max(0, value)];
                Array.Copy(m_Positions, resized, Math.Min(m_Positions.Length, resized.Length));
                m_Positions = resized;
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return m_Positions[index];
        }

        internal override void OnCloned()
        {
            base.OnCloned();
            m_Positions = (Vector3[])m_Positions.Clone();
        }
    }

    public class TrailRenderer : Renderer
    {
        public bool autodestruct { get; set; }

        /// <summary>
        /// Unity removes every point of the trail here; this stub keeps no trail points, so the
        /// body is empty.
        /// </summary>
        public void Clear()
        {
        }
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
    }

    public class LODGroup : Component
    {
        private LOD[] m_LODs = new LOD[0];
        public int forcedLOD { get; private set; } = -1;

        /// <summary>
        /// m_LODs is only ever an empty array or a clone of one, so this always gives no levels,
        /// unlike Unity, which returns the levels set on the group.
        /// </summary>
        public LOD[] GetLODs()
        {
            return (LOD[])m_LODs.Clone();
        }

        public void ForceLOD(int index)
        {
            forcedLOD = index;
        }

        internal override void OnCloned()
        {
            m_LODs = (LOD[])m_LODs.Clone();
        }
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Color fogColor { get; set; } = Color.gray;
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
    }

    public class WindZone : Component
    {
    }
}
