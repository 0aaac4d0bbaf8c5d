// Stand-in for the Unity engine (UnityEngine): textures and render textures held as pixel arrays in memory.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB32 = 5, RGBA32 = 4, RHalf = 15, RFloat = 18, RGBAFloat = 20 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, RFloat = 14, RHalf = 15 }

    public abstract class Texture : Object
    {
        internal Color[] pixels;
        internal bool eightBit;
        public int width { get; protected set; }
        public int height { get; protected set; }

        // As in the engine, a texture stays loaded (listed by Resources.FindObjectsOfTypeAll) until it is destroyed.
        internal static readonly List<Texture> s_Loaded = new List<Texture>();
        static Texture() { EngineLoop.ResetHook += s_Loaded.Clear; }

        protected void Allocate(int w, int h, bool bytes) { width = w; height = h; eightBit = bytes; pixels = new Color[w * h]; s_Loaded.Add(this); }

        // Stores the colours as the texture's format keeps them (8-bit formats round each channel to 1/255).
        internal void Store(Color[] source)
        {
            for (int i = 0; i < pixels.Length && i < source.Length; i++)
            {
                var c = source[i];
                pixels[i] = eightBit ? new Color(Q(c.r), Q(c.g), Q(c.b), Q(c.a)) : c;
            }
        }

        static float Q(float v) => Mathf.Round(Mathf.Clamp01(v) * 255f) / 255f;
    }

    public class Texture2D : Texture
    {
        Color[] pending;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// mipChain is ignored and the texture holds one level, where Unity would also allocate
        /// mipmaps.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Allocate(width, height, textureFormat == TextureFormat.ARGB32 || textureFormat == TextureFormat.RGBA32 || textureFormat == TextureFormat.Alpha8);
        }

        public Color[] GetPixels() => (Color[])(pending ?? pixels).Clone();
        public void SetPixels(Color[] colors)
        {
            if (colors.Length != width * height) throw new ArgumentException("SetPixels: the array does not match the texture size");
            pending = (Color[])colors.Clone();
        }

        // Reads a block of the active render texture into this texture (Apply makes it the texture's content).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var rt = RenderTexture.active;
            // With no active render texture Unity reads the screen; this stub throws.
            if (rt == null) throw new InvalidOperationException("ReadPixels: no active render texture");
            var block = GetPixels();
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (sx < rt.width && sy < rt.height && dx < width && dy < height) block[dy * width + dx] = rt.pixels[sy * rt.width + sx];
                }
            pending = block;
        }

        public void Apply()
        {
            if (pending != null) Store(pending);
            pending = null;
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            Allocate(width, height, format == RenderTextureFormat.ARGB32);
        }

        /// <summary>
        /// Zeroes the pixels, where Unity leaves the contents undefined.
        /// </summary>
        public void DiscardContents() { if (pixels != null) Array.Clear(pixels, 0, pixels.Length); }
        public void Release() { pixels = new Color[width * height]; }
    }

    public static class Graphics
    {
        // Copies a texture into a render texture, scaling by nearest sample when the sizes differ.
        public static void Blit(Texture source, RenderTexture dest)
        {
            // Leaves RenderTexture.active as it was, where Unity's Blit makes dest active.
            var scaled = new Color[dest.width * dest.height];
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    scaled[y * dest.width + x] = source.pixels[(y * source.height / dest.height) * source.width + x * source.width / dest.width];
            dest.Store(scaled);
        }

        public static void CopyTexture(Texture src, Texture dst)
        {
            if (src.width != dst.width || src.height != dst.height) throw new ArgumentException("CopyTexture: the sizes differ");
            dst.Store(src.pixels);
        }
    }
}
