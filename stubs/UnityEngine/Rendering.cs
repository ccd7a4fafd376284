// Engine stand-in: textures with real pixel buffers, sprites, materials, renderers, the orthographic camera and canvases. Nothing is drawn.
using System;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        int m_width, m_height;
        Color[] m_pixels;
        internal bool m_readable = true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// textureFormat and mipChain are ignored: every pixel is kept as a full Color and starts
        /// as transparent black. Unity honours the format, so an RGB24 texture keeps no alpha.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_width = width; m_height = height;
            m_pixels = new Color[width * height];
        }

        /// <summary>The placeholder for art that has no file: opaque white, 100 x 100 pixels (one world unit at 100 pixels per unit).</summary>
        internal static Texture2D Blank(string name)
        {
            Texture2D t = new Texture2D(100, 100);
            t.name = name;
            for (int i = 0; i < t.m_pixels.Length; i++) t.m_pixels[i] = Color.white;
            return t;
        }

        public int width { get { return m_width; } }
        public int height { get { return m_height; } }

        void CheckReadable()
        {
            if (!m_readable) throw new UnityException("Texture '" + name + "' is not readable, the texture memory can not be accessed from scripts.");
        }

        public Color GetPixel(int x, int y)
        {
            CheckReadable();
            // Out-of-range coordinates are clamped to the edge whatever the wrap mode. Unity
            // repeats them when the wrap mode is Repeat, its default for new textures.
            x = Mathf.Clamp(x, 0, m_width - 1); y = Mathf.Clamp(y, 0, m_height - 1);
            return m_pixels[y * m_width + x];
        }
        /// <summary>Blends the four pixels around (u, v), as the engine does; u and v are 0..1 across the texture, clamped at the edges.</summary>
        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * m_width - 0.5f, fy = v * m_height - 0.5f;
            int x = Mathf.FloorToInt(fx), y = Mathf.FloorToInt(fy);
            float tx = fx - x, ty = fy - y;
            Color bottom = GetPixel(x, y) * (1 - tx) + GetPixel(x + 1, y) * tx;
            Color top = GetPixel(x, y + 1) * (1 - tx) + GetPixel(x + 1, y + 1) * tx;
            return bottom * (1 - ty) + top * ty;
        }
        public Color[] GetPixels() { CheckReadable(); return (Color[])m_pixels.Clone(); }
        public void SetPixel(int x, int y, Color c)
        {
            // Unlike GetPixel, this does not check m_readable, so writing to a non-readable
            // texture succeeds here, whereas Unity throws.
            if (x < 0 || y < 0 || x >= m_width || y >= m_height) return;
            m_pixels[y * m_width + x] = c;
        }
        public void SetPixels(Color[] colors) { Array.Copy(colors, m_pixels, Math.Min(colors.Length, m_pixels.Length)); }
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { if (makeNoLongerReadable) m_readable = false; }

        public void Resize(int width, int height)
        {
            m_width = width; m_height = height; m_pixels = new Color[width * height];
        }

        /// <summary>Copies from the active render target; the stand-in draws nothing, so the screen is the camera's clear colour.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            Camera cam = Camera.main;
            Color clear = cam != null ? cam.backgroundColor : Color.black;
            // Only the size of source is used and its x and y are ignored, unlike Unity, which
            // reads from that position of the render target.
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++) SetPixel(destX + i, destY + j, clear);
        }

        Image<Rgba32> ToImage()
        {
            Image<Rgba32> img = new Image<Rgba32>(m_width, m_height);
            for (int y = 0; y < m_height; y++)
                for (int x = 0; x < m_width; x++)
                {
                    Color32 c = m_pixels[y * m_width + x];
                    img[x, m_height - 1 - y] = new Rgba32(c.r, c.g, c.b, c.a);
                }
            return img;
        }

        public byte[] EncodeToJPG(int quality = 75)
        {
            using (Image<Rgba32> img = ToImage())
            using (MemoryStream ms = new MemoryStream())
            {
                img.Save(ms, new SixLabors.ImageSharp.Formats.Jpeg.JpegEncoder { Quality = quality });
                return ms.ToArray();
            }
        }

        public bool LoadImage(byte[] data)
        {
            try
            {
                using (Image<Rgba32> img = Image.Load<Rgba32>(data))
                {
                    Resize(img.Width, img.Height);
                    for (int y = 0; y < m_height; y++)
                        for (int x = 0; x < m_width; x++)
                        {
                            Rgba32 p = img[x, m_height - 1 - y];
                            m_pixels[y * m_width + x] = new Color32(p.R, p.G, p.B, p.A);
                        }
                }
                return true;
            }
            catch (Exception) { return false; }
        }

        internal override Object InternalClone()
        {
            Texture2D t = (Texture2D)base.InternalClone();
            t.m_pixels = (Color[])m_pixels.Clone();
            return t;
        }
    }

    public sealed class Sprite : Object
    {
        Texture2D m_texture;
        Rect m_rect;
        Vector2 m_pivot;
        float m_ppu;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight)
        {
            Sprite s = new Sprite();
            s.m_texture = texture;
            s.m_rect = rect;
            s.m_pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            s.m_ppu = pixelsPerUnit;
            s.name = texture != null ? texture.name : "";
            return s;
        }

        internal static Sprite Blank(string name)
        {
            return Create(Texture2D.Blank(name), new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f));
        }

        public Texture2D texture { get { return m_texture; } }
        public Rect rect { get { return m_rect; } }
        /// <summary>In pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot { get { return m_pivot; } }
        public float pixelsPerUnit { get { return m_ppu; } }
        public Bounds bounds
        {
            get
            {
                Vector2 size = m_rect.size / m_ppu;
                Vector2 center = (m_rect.size * 0.5f - m_pivot) / m_ppu;
                return new Bounds(center, new Vector3(size.x, size.y, 0.2f));
            }
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader here, unlike Unity, whose Shader.Find returns null for a
        /// shader it cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Shader shader;

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
        }
        internal Material() { }

        internal override Object InternalClone() { return new Material(this); }
    }

    /// <summary>The project's sorting layers; a name that is not one of them falls back to "Default".</summary>
    internal static class SortingLayers
    {
        internal static readonly string[] Names = { "Default", "Make", "MakeFront", "Tool", "UI" };
        internal static string Valid(string n) { return Array.IndexOf(Names, n) >= 0 ? n : "Default"; }
    }

    public class Renderer : Component
    {
        bool m_enabled = true;
        Material m_material;
        bool m_instanced;
        string m_sortingLayerName = "Default";
        public int sortingOrder;

        public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
        public Material sharedMaterial { get { return m_material; } set { m_material = value; m_instanced = false; } }
        /// <summary>The first read makes this renderer's own copy of the shared material.</summary>
        public Material material
        {
            get
            {
                if (m_material != null && !m_instanced) { m_material = new Material(m_material); m_material.name += " (Instance)"; m_instanced = true; }
                return m_material;
            }
            set { m_material = value; m_instanced = true; }
        }
        public string sortingLayerName { get { return m_sortingLayerName; } set { m_sortingLayerName = SortingLayers.Valid(value); } }
        /// <summary>
        /// The ID here is the layer's index in Names. In Unity each layer's ID is a separate unique
        /// number, not its position in the order; only Default is 0.
        /// </summary>
        public int sortingLayerID { get { return Array.IndexOf(SortingLayers.Names, m_sortingLayerName); } }

        internal static Bounds WorldBounds(Transform t, Bounds local)
        {
            Vector3 mn = local.min, mx = local.max;
            Bounds b = new Bounds(t.TransformPoint(mn), Vector3.zero);
            b.Encapsulate(t.TransformPoint(new Vector3(mn.x, mx.y, mn.z)));
            b.Encapsulate(t.TransformPoint(new Vector3(mx.x, mn.y, mn.z)));
            b.Encapsulate(t.TransformPoint(new Vector3(mx.x, mx.y, mn.z)));
            return b;
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        static Material s_default;
        public Sprite sprite;
        public Color color = Color.white;

        public SpriteRenderer()
        {
            if (s_default == null) s_default = new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" };
            sharedMaterial = s_default;
        }

    }

    public struct LayerMask
    {
        static readonly string[] s_names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public int value;
        public static implicit operator int(LayerMask m) { return m.value; }
        public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }
        public static int NameToLayer(string layerName) { return Array.IndexOf(s_names, layerName); }
    }

    /// <summary>Orthographic camera; screen points map onto Screen.width x Screen.height pixels.</summary>
    public sealed class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public float nearClipPlane = 0.3f;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0);

        public static Camera main
        {
            get
            {
                foreach (GameObject go in Runtime.LiveObjects())
                {
                    if (!go.activeInHierarchy || !go.CompareTag("MainCamera")) continue;
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }

        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public float aspect { get { return (float)pixelWidth / pixelHeight; } }

        /// <summary>
        /// Only position and orthographicSize are used, as if the camera were unrotated and
        /// orthographic. Unity also applies the camera's rotation and, for a perspective camera,
        /// the depth.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 l = p - transform.position;
            return new Vector3((l.x / (orthographicSize * aspect) + 1) * 0.5f * pixelWidth,
                               (l.y / orthographicSize + 1) * 0.5f * pixelHeight, l.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (s.x / pixelWidth * 2 - 1) * orthographicSize * aspect,
                               c.y + (s.y / pixelHeight * 2 - 1) * orthographicSize, c.z + s.z);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1;
    }
}
