// Stand-in for Unity's UnityEngine.Texture kinds and Sprite: sizes, settings and Texture2D pixels are kept; nothing is drawn.
using System;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, BGRA32 = 14 }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7 }

    public class Texture : Object
    {
        [SerializeField] protected int m_Width;
        [SerializeField] protected int m_Height;

        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode = TextureWrapMode.Repeat;

        public int width { get { return m_Width; } }
        public int height { get { return m_Height; } }
    }

    public class Texture2D : Texture
    {
        [SerializeField] Color[] m_Pixels;
        [SerializeField] TextureFormat m_Format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Reinitialize(width, height, textureFormat);
        }

        Texture2D() { }

        public TextureFormat format { get { return m_Format; } }

        public Color GetPixel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0) { return new Color(0f, 0f, 0f, 0f); }
            x = wrapMode == TextureWrapMode.Clamp ? Mathf.Clamp(x, 0, m_Width - 1) : ((x % m_Width) + m_Width) % m_Width;
            y = wrapMode == TextureWrapMode.Clamp ? Mathf.Clamp(y, 0, m_Height - 1) : ((y % m_Height) + m_Height) % m_Height;
            return m_Pixels[y * m_Width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) { m_Pixels[y * m_Width + x] = color; }
        }

        // Uploads to the GPU in Unity; the pixels here are already current.
        public void Apply() { }

        // Copies a rectangle of the active render target to (destX, destY); nothing is rendered, so it is blank.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++) { SetPixel(destX + x, destY + y, new Color(0f, 0f, 0f, 0f)); }
            }
        }

        public byte[] EncodeToPNG() { return Png.Encode(m_Width, m_Height, m_Pixels); }

        // Replaces size and pixels with those of PNG data; false if the data is not a PNG this can read.
        public bool LoadImage(byte[] data)
        {
            int w, h;
            Color[] px = Png.Decode(data, out w, out h);
            if (px == null) { return false; }
            m_Width = w;
            m_Height = h;
            m_Pixels = px;
            m_Format = TextureFormat.RGBA32;
            return true;
        }

        void Reinitialize(int width, int height, TextureFormat textureFormat)
        {
            m_Width = Math.Max(0, width);
            m_Height = Math.Max(0, height);
            m_Format = textureFormat;
            m_Pixels = new Color[m_Width * m_Height];
        }

        // A blank placeholder for art that is not here.
        internal static Texture2D Placeholder(string name) { return new Texture2D(1, 1) { name = name }; }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            this.format = format;
        }

        RenderTexture() { }

        public static RenderTexture active { get; set; }

        public int depth;
        public RenderTextureFormat format;

        // Its contents are undefined afterwards; there are none here.
        public void DiscardContents() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        // In pixels from the rect's corner, as in Unity.
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
        }

        public Bounds bounds
        {
            get { return new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f)); }
        }

        // A blank placeholder for art that is not here.
        internal static Sprite Placeholder(string name)
        {
            Sprite s = Create(Texture2D.Placeholder(name), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
            s.name = name;
            return s;
        }
    }
}
