// Stand-in for the Unity engine's art assets: blank placeholders that keep their name and size; a Texture2D keeps
// the pixels set on it and the bytes it was loaded from.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's textures, fonts and sprites; a Texture2D stores its pixels in one row-major
    /// array that is created blank on first use.
    /// </summary>
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, BGRA32 = 14 }
    public enum SpriteMeshType { FullRect, Tight }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapModeU { get; set; }
        public TextureWrapMode wrapModeV { get; set; }
        /// <summary>Reads as the U mode; setting it sets both.</summary>
        public TextureWrapMode wrapMode { get { return wrapModeU; } set { wrapModeU = value; wrapModeV = value; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        Color[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
        }

        public TextureFormat format { get; private set; }
        internal byte[] m_ImageBytes;

        Color[] Pixels { get { return m_Pixels ?? (m_Pixels = new Color[width * height]); } }

        int Index(int x, int y)
        {
            if (wrapModeU == TextureWrapMode.Clamp) x = Mathf.Clamp(x, 0, width - 1); else x = ((x % width) + width) % width;
            if (wrapModeV == TextureWrapMode.Clamp) y = Mathf.Clamp(y, 0, height - 1); else y = ((y % height) + height) % height;
            return y * width + x;
        }

        public void SetPixel(int x, int y, Color color) { Pixels[Index(x, y)] = color; }
        public Color GetPixel(int x, int y) { return Pixels[Index(x, y)]; }
        public void SetPixels(Color[] colors) { Array.Copy(colors, Pixels, Math.Min(colors.Length, Pixels.Length)); }
        public Color[] GetPixels() { return (Color[])Pixels.Clone(); }
        /// <summary>
        /// Does nothing here, while Unity uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        /// <summary>Keeps the bytes; a PNG gives its size from its header.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            m_ImageBytes = (byte[])data.Clone();
            if (data.Length >= 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G' && data[12] == 'I' && data[13] == 'H')
            {
                width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
                // Unity decodes the image into pixels; here only a PNG's size is read and the
                // pixels stay blank, and any non-empty data returns true, where Unity returns
                // false for data it cannot decode.
                m_Pixels = null;
            }
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }
        public int depth { get; set; }
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        /// <summary>Left, bottom, right, top border in pixels (for sliced drawing).</summary>
        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default(Vector4))
        {
            return new Sprite
            {
                texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, border = border,
                name = texture != null ? texture.name : "",
            };
        }
    }
}
