// Stand-in for the engine (Unity): cameras, renderers, colliders, materials and textures. It
// projects and hits as the engine does but renders nothing: GL only records the line strips.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// A perspective camera looking along its forward axis, over the whole screen.
    /// </summary>
    public class Camera : Behaviour
    {
        private float m_Aspect = -1f;

        public float fieldOfView = 60f;

        public Rect pixelRect { get { return new Rect(0f, 0f, Screen.width, Screen.height); } }
        public float aspect { get { return m_Aspect > 0f ? m_Aspect : (float)Screen.width / Screen.height; } set { m_Aspect = value; } }

        public static Camera main
        {
            get
            {
                return FindObjectsOfType<Camera>().FirstOrDefault(Item => Item.enabled && Item.gameObject.tag == "MainCamera");
            }
        }

        private float TanHalfFieldOfView { get { return Mathf.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f); } }

        public Vector3 WorldToViewportPoint(Vector3 Position)
        {
            Vector3 Local = Quaternion.Inverse(transform.rotation) * (Position - transform.position);
            float Height = Local.z * TanHalfFieldOfView;
            return new Vector3(0.5f + 0.5f * Local.x / (Height * aspect), 0.5f + 0.5f * Local.y / Height, Local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 Position)
        {
            Vector3 Viewport = WorldToViewportPoint(Position);
            Rect Pixels = pixelRect;
            return new Vector3(Pixels.x + Viewport.x * Pixels.width, Pixels.y + Viewport.y * Pixels.height, Viewport.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 Position)
        {
            Rect Pixels = pixelRect;
            return new Vector3((Position.x - Pixels.x) / Pixels.width, (Position.y - Pixels.y) / Pixels.height, Position.z);
        }

        public Ray ScreenPointToRay(Vector3 Position)
        {
            Vector3 Viewport = ScreenToViewportPoint(Position);
            Vector3 Direction = new Vector3((Viewport.x * 2f - 1f) * TanHalfFieldOfView * aspect, (Viewport.y * 2f - 1f) * TanHalfFieldOfView, 1f);
            return new Ray(transform.position, transform.rotation * Direction);
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// A name that matches no shader still gives a new shader here, unlike Unity, which returns
        /// null.
        /// </summary>
        public static Shader Find(string Name) { return new Shader() { name = Name }; }
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Texture mainTexture;

        public Material(Shader Shader) { shader = Shader; }
        public Material(Material Source)
        {
            shader = Source.shader;
            color = Source.color;
            mainTexture = Source.mainTexture;
            name = Source.name;
        }

        /// <summary>
        /// Readies the renderer, which is not there: nothing to do.
        /// </summary>
        public bool SetPass(int Pass) { return true; }
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode;
    }

    /// <summary>
    /// Pixels are kept row by row from the bottom, as the engine does.
    /// </summary>
    public class Texture2D : Texture
    {
        private Color32[] m_Pixels;

        public Texture2D(int Width, int Height)
        {
            width = Width;
            height = Height;
            m_Pixels = new Color32[Width * Height];
        }

        public Color32[] GetPixels32() { return (Color32[])m_Pixels.Clone(); }
        public void SetPixels32(Color32[] Pixels) { m_Pixels = (Color32[])Pixels.Clone(); }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D Texture, Rect Rect, Vector2 Pivot)
        {
            return new Sprite() { texture = Texture, rect = Rect, pivot = Pivot, name = Texture.name };
        }
    }

    public class Renderer : Component
    {
        private Material m_Material;

        public Material sharedMaterial;
        public Material material
        {
            get
            {
                if (m_Material == null && sharedMaterial != null) m_Material = new Material(sharedMaterial);
                return m_Material;
            }
            set
            {
                m_Material = value;
                sharedMaterial = value;
            }
        }

        /// <summary>
        /// The world box of the unit quad in the object's local XY plane.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                Bounds Box = new Bounds(transform.TransformPoint(new Vector3(-0.5f, -0.5f, 0f)), Vector3.zero);
                Box.Encapsulate(transform.TransformPoint(new Vector3(0.5f, -0.5f, 0f)));
                Box.Encapsulate(transform.TransformPoint(new Vector3(-0.5f, 0.5f, 0f)));
                Box.Encapsulate(transform.TransformPoint(new Vector3(0.5f, 0.5f, 0f)));
                return Box;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class MeshCollider : Collider { }

    public struct RaycastHit
    {
        public Transform transform;
        public Collider collider;
        public Vector3 point;
        public float distance;
        public Vector2 textureCoord;
    }

    public static class Physics
    {
        /// <summary>
        /// Every hit of the ray on an active mesh collider, each taken as the unit quad of its
        /// object in the local XY plane; the texture coordinate runs 0..1 across the quad.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray Ray)
        {
            List<RaycastHit> Hits = new List<RaycastHit>();
            foreach (MeshCollider Collider in Object.FindObjectsOfType<MeshCollider>().Where(Item => Item.enabled))
            {
                Transform Quad = Collider.transform;
                Vector3 Origin = Quad.InverseTransformPoint(Ray.origin);
                Vector3 Direction = Quad.InverseTransformPoint(Ray.origin + Ray.direction) - Origin;
                if (Mathf.Abs(Direction.z) < 1e-6f) continue;
                float Along = -Origin.z / Direction.z;
                Vector3 Local = Origin + Direction * Along;
                // A hit counts from either face of the quad, unlike Unity, whose physics queries
                // skip a mesh collider's back faces by default.
                if (Along < 0f || Mathf.Abs(Local.x) > 0.5f || Mathf.Abs(Local.y) > 0.5f) continue;
                Vector3 Point = Quad.TransformPoint(Local);
                Hits.Add(new RaycastHit()
                {
                    transform = Quad,
                    collider = Collider,
                    point = Point,
                    distance = Vector3.Distance(Ray.origin, Point),
                    textureCoord = new Vector2(Local.x + 0.5f, Local.y + 0.5f)
                });
            }
            return Hits.ToArray();
        }
    }

    /// <summary>
    /// Records the line strips drawn in the current frame, with their colour and vertices; the
    /// matrix calls have nothing to act on.
    /// </summary>
    public static class GL
    {
        public sealed class LineStrip
        {
            public UnityEngine.Color Color;
            public readonly List<Vector3> Vertices = new List<Vector3>();
        }

        public const int LINE_STRIP = 2;

        internal static List<LineStrip> s_CurrentFrame = new List<LineStrip>();
        internal static List<LineStrip> s_LastFrame = new List<LineStrip>();
        private static LineStrip s_Strip;
        private static UnityEngine.Color s_Color = UnityEngine.Color.white;

        public static void Clear(bool ClearDepth, bool ClearColor, UnityEngine.Color BackgroundColor) { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadIdentity() { }
        public static void LoadOrtho() { }
        /// <summary>
        /// Any mode other than a line strip records nothing, unlike Unity, which also draws lines,
        /// triangles and quads.
        /// </summary>
        public static void Begin(int Mode) { s_Strip = Mode == LINE_STRIP ? new LineStrip() { Color = s_Color } : null; }
        public static void Color(UnityEngine.Color Color)
        {
            s_Color = Color;
            if (s_Strip != null) s_Strip.Color = Color;
        }
        public static void Vertex3(float X, float Y, float Z)
        {
            if (s_Strip != null) s_Strip.Vertices.Add(new Vector3(X, Y, Z));
        }
        public static void End()
        {
            if (s_Strip != null) s_CurrentFrame.Add(s_Strip);
            s_Strip = null;
        }
    }

    /// <summary>
    /// A root canvas without a camera overlays the screen: its rectangle is the screen in pixels.
    /// </summary>
    public class Canvas : Behaviour
    {
        /// <summary>
        /// The stub has no render mode: a root canvas is treated as an overlay whenever this is
        /// null, whereas Unity decides by the canvas's renderMode.
        /// </summary>
        public Camera worldCamera;

        internal static void UpdateRootCanvases()
        {
            foreach (Canvas Item in EngineHost.s_Objects.Where(Item => Item.transform.parent == null).SelectMany(Item => Item.m_Components.OfType<Canvas>()))
            {
                RectTransform Rect = Item.transform as RectTransform;
                if (Item.worldCamera != null || Rect == null) continue;
                Rect.anchorMin = Vector2.zero;
                Rect.anchorMax = Vector2.zero;
                Rect.pivot = new Vector2(0.5f, 0.5f);
                Rect.sizeDelta = new Vector2(Screen.width, Screen.height);
                Rect.localPosition = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
                Rect.localScale = Vector3.one;
            }
        }
    }

    public class Animation : Behaviour { }
}
