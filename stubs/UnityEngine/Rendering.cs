// Stand-ins for Unity's renderers, materials, shaders, textures, meshes, cameras and fog settings.
// Nothing is drawn: they keep the state the scripts set and read.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FogMode
    {
        Linear = 1,
        Exponential = 2,
        ExponentialSquared = 3
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public static class RenderSettings
    {
        public static bool fog;
        public static Color fogColor = Color.gray;
        public static float fogDensity = 0.01f;
        public static float fogStartDistance;
        public static float fogEndDistance = 300f;
        public static FogMode fogMode = FogMode.ExponentialSquared;
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> ms_shaders = new Dictionary<string, Shader>();

        private Shader(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// A name that matches no shader still gives a new Shader here, cached per name, whereas
        /// Unity's Shader.Find returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            Shader shader;
            if (!ms_shaders.TryGetValue(name, out shader))
            {
                shader = ms_shaders[name] = new Shader(name);
            }
            return shader;
        }

        /// <summary>
        /// Does nothing in this stub; Unity stores the color as a global shader property.
        /// </summary>
        public static void SetGlobalColor(string propertyName, Color color)
        {
        }

        /// <summary>
        /// Does nothing in this stub; Unity stores the value as a global shader property.
        /// </summary>
        public static void SetGlobalFloat(string propertyName, float value)
        {
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> m_properties = new Dictionary<string, object>();

        public Shader shader;
        public int renderQueue = 2000;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader == null ? "" : shader.name;
            m_properties["_Color"] = Color.white;
            m_properties["_MainTex"] = null;
        }

        public Material(Material source)
        {
            shader = source.shader;
            renderQueue = source.renderQueue;
            name = source.name;
            foreach (KeyValuePair<string, object> p in source.m_properties)
            {
                m_properties[p.Key] = p.Value;
            }
        }

        /// <summary>
        /// Here only the two preset properties and those already set count, and a texture counts
        /// once its offset is set; Unity answers from the shader's declared properties.
        /// </summary>
        public bool HasProperty(string propertyName)
        {
            return m_properties.ContainsKey(propertyName) || m_properties.ContainsKey(propertyName + "#offset");
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureScale
        {
            get { return GetTextureScale("_MainTex"); }
            set { SetTextureScale("_MainTex", value); }
        }

        private T Get<T>(string key, T fallback)
        {
            object v;
            return m_properties.TryGetValue(key, out v) && v is T ? (T)v : fallback;
        }

        public Color GetColor(string propertyName)
        {
            return Get(propertyName, Color.black);
        }

        public void SetColor(string propertyName, Color color)
        {
            m_properties[propertyName] = color;
        }

        public Texture GetTexture(string propertyName)
        {
            return Get<Texture>(propertyName, null);
        }

        public void SetTexture(string propertyName, Texture texture)
        {
            m_properties[propertyName] = texture;
        }

        public Vector2 GetTextureOffset(string propertyName)
        {
            return Get(propertyName + "#offset", Vector2.zero);
        }

        public void SetTextureOffset(string propertyName, Vector2 offset)
        {
            m_properties[propertyName + "#offset"] = offset;
        }

        public Vector2 GetTextureScale(string propertyName)
        {
            return Get(propertyName + "#scale", Vector2.one);
        }

        public void SetTextureScale(string propertyName, Vector2 scale)
        {
            m_properties[propertyName + "#scale"] = scale;
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Reads the size from PNG data; data that is not an image gives Unity's 8x8 "?" texture.</summary>
        public bool LoadImage(byte[] data)
        {
            // Only PNG data is recognised here; JPG data, which Unity also decodes, gives the 8x8
            // fallback and false in this stub.
            bool png = data != null && data.Length >= 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
            width = png ? (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19] : 8;
            height = png ? (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23] : 8;
            return png;
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
    }

    public class MeshFilter : Component
    {
        private Mesh m_mesh;
        public Mesh sharedMesh;

        /// <summary>The object's own copy of the shared mesh, made on first use.</summary>
        public Mesh mesh
        {
            get
            {
                if (m_mesh == null)
                {
                    m_mesh = new Mesh();
                    if (sharedMesh != null)
                    {
                        m_mesh.vertices = sharedMesh.vertices.ToArray();
                        m_mesh.uv = sharedMesh.uv.ToArray();
                        m_mesh.triangles = sharedMesh.triangles.ToArray();
                    }
                    sharedMesh = m_mesh;
                }
                return m_mesh;
            }
            set
            {
                m_mesh = value;
                sharedMesh = value;
            }
        }
    }

    public class Renderer : Component
    {
        private bool m_instanced;
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];

        public Material sharedMaterial
        {
            get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
            set
            {
                m_instanced = false;
                sharedMaterials = new[] { value };
            }
        }

        /// <summary>The renderer's own copies of its materials, made on first use.</summary>
        public Material[] materials
        {
            get
            {
                if (!m_instanced)
                {
                    m_instanced = true;
                    sharedMaterials = sharedMaterials.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
                }
                return sharedMaterials;
            }
            set
            {
                m_instanced = true;
                sharedMaterials = value;
            }
        }

        public Material material
        {
            get { return materials.Length > 0 ? materials[0] : null; }
            set { materials = new[] { value }; }
        }

        /// <summary>
        /// Here this means only that the renderer is enabled and its object is active; in Unity it
        /// is true only while some camera actually renders the object.
        /// </summary>
        public bool isVisible
        {
            get { return enabled && gameObject.activeInHierarchy; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Camera : Behaviour
    {
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public int cullingMask = -1;
        public float depth;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        private Rect m_rect = new Rect(0f, 0f, 1f, 1f);

        public static Camera main
        {
            get { return allCameras.FirstOrDefault(c => c.CompareTag("MainCamera")); }
        }

        public static Camera[] allCameras
        {
            get { return FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray(); }
        }

        public Rect pixelRect
        {
            get { return new Rect(m_rect.x * Screen.width, m_rect.y * Screen.height, m_rect.width * Screen.width, m_rect.height * Screen.height); }
            set { m_rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
        }

        public int pixelHeight
        {
            get { return (int)pixelRect.height; }
        }

        public float aspect
        {
            get { return pixelRect.width / pixelRect.height; }
        }

        /// <summary>Half the view's height at a distance along the view direction.</summary>
        private float HalfHeight(float distance)
        {
            return orthographic ? orthographicSize : distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float half = HalfHeight(local.z);
            Rect r = pixelRect;
            return new Vector3(r.x + r.width * 0.5f * (1f + local.x / (half * aspect)), r.y + r.height * 0.5f * (1f + local.y / half), local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float half = HalfHeight(position.z);
            Rect r = pixelRect;
            Vector3 local = new Vector3(((position.x - r.x) / (r.width * 0.5f) - 1f) * half * aspect, ((position.y - r.y) / (r.height * 0.5f) - 1f) * half, position.z);
            return transform.position + transform.rotation * local;
        }
    }
}
