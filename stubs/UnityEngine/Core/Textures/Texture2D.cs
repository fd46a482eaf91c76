// Stand-in for UnityEngine.Texture2D (Unity engine): keeps real pixels (row 0 at the bottom); PNG/JPG via StbImageSharp/StbImageWriteSharp.
using System;
using System.IO;
using Unity.Collections;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        int m_Width, m_Height;
        TextureFormat m_Format;
        bool m_MipChain;
        internal byte[] m_Data;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            Init(width, height, textureFormat, mipChain);
        }

        void Init(int w, int h, TextureFormat f, bool mip)
        {
            if (w < 0 || h < 0) throw new ArgumentException("Texture dimensions must be positive.");
            m_Width = w; m_Height = h; m_Format = f; m_MipChain = mip;
            m_Data = new byte[w * h * PixelCodec.BytesPerPixel(f)];
        }

        public override int width { get => m_Width; set => throw new NotSupportedException("Texture2D width cannot be set"); }
        public override int height { get => m_Height; set => throw new NotSupportedException("Texture2D height cannot be set"); }
        public TextureFormat format => m_Format;
        public override int mipmapCount => m_MipChain ? 1 + (int)Math.Floor(Math.Log2(Math.Max(1, Math.Max(m_Width, m_Height)))) : 1;

        static Texture2D s_White, s_Black;
        public static Texture2D whiteTexture => IsAlive(s_White) ? s_White : (s_White = Solid(Color.white, "UnityWhite"));
        public static Texture2D blackTexture => IsAlive(s_Black) ? s_Black : (s_Black = Solid(Color.black, "UnityBlack"));
        static Texture2D Solid(Color c, string n)
        {
            var t = new Texture2D(4, 4) { name = n };
            for (int i = 0; i < 16; i++) PixelCodec.Write(t.m_Data, i, t.m_Format, c);
            return t;
        }

        int Wrap(int v, int size) => wrapMode == TextureWrapMode.Repeat ? ((v % size) + size) % size : Math.Clamp(v, 0, size - 1);
        public Color GetPixel(int x, int y) => m_Width == 0 || m_Height == 0 ? Color.clear : PixelCodec.Read(m_Data, Wrap(y, m_Height) * m_Width + Wrap(x, m_Width), m_Format);
        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * m_Width - 0.5f, fy = v * m_Height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            var a = Color.LerpUnclamped(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx);
            var b = Color.LerpUnclamped(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
            return Color.LerpUnclamped(a, b, ty);
        }
        public Color[] GetPixels() => GetPixels(0, 0, m_Width, m_Height);
        public Color[] GetPixels(int miplevel) => GetPixels();
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || x + blockWidth > m_Width || y + blockHeight > m_Height) throw new ArgumentException("Texture rectangle is out of bounds");
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = PixelCodec.Read(m_Data, (y + j) * m_Width + x + i, m_Format);
            return r;
        }
        public Color32[] GetPixels32() { var p = GetPixels(); var r = new Color32[p.Length]; for (int i = 0; i < p.Length; i++) r[i] = p[i]; return r; }
        public Color32[] GetPixels32(int miplevel) => GetPixels32();

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            PixelCodec.Write(m_Data, y * m_Width + x, m_Format, color);
        }
        public void SetPixels(Color[] colors) => SetPixels(0, 0, m_Width, m_Height, colors);
        public void SetPixels(Color[] colors, int miplevel) => SetPixels(colors);
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel) => SetPixels(x, y, blockWidth, blockHeight, colors);
        public void SetPixels32(Color32[] colors) { var c = new Color[colors.Length]; for (int i = 0; i < c.Length; i++) c[i] = colors[i]; SetPixels(c); }
        public void SetPixels32(Color32[] colors, int miplevel) => SetPixels32(colors);

        public byte[] GetRawTextureData() => (byte[])m_Data.Clone();
        public NativeArray<T> GetRawTextureData<T>() where T : struct => GetPixelData<T>(0);
        public NativeArray<T> GetPixelData<T>(int mipLevel) where T : struct =>
            new NativeArray<T>(m_Data, 0, m_Data.Length / System.Runtime.InteropServices.Marshal.SizeOf<T>());
        public void LoadRawTextureData(byte[] data)
        {
            if (data == null || data.Length < m_Data.Length) throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            Buffer.BlockCopy(data, 0, m_Data, 0, m_Data.Length);
        }
        public void SetPixelData<T>(T[] data, int mipLevel, int sourceDataStartIndex = 0) where T : struct
        {
            var bytes = System.Runtime.InteropServices.MemoryMarshal.AsBytes(data.AsSpan(sourceDataStartIndex));
            bytes.Slice(0, Math.Min(bytes.Length, m_Data.Length)).CopyTo(m_Data);
        }
        public void SetPixelData<T>(NativeArray<T> data, int mipLevel, int sourceDataStartIndex = 0) where T : struct => SetPixelData(data.ToArray(), mipLevel, sourceDataStartIndex);

        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
        public bool Reinitialize(int width, int height) { Init(width, height, m_Format, m_MipChain); return true; }
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap) { Init(width, height, format, hasMipMap); return true; }

        // Reads from RenderTexture.active (or the blank screen when none is active) into this texture at (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            var src = RenderTexture.active;
            src?.DrawCameras();
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            for (int j = 0; j < h; j++)
                for (int i = 0; i < w; i++)
                {
                    int x = sx + i, y = sy + j;
                    Color c = src != null
                        ? (x >= 0 && y >= 0 && x < src.width && y < src.height ? src.ReadTexel(x, y) : Color.clear)
                        : Color.black;
                    SetPixel(destX + i, destY + j, c);
                }
        }

        internal override Color ReadTexel(int x, int y) => GetPixel(x, y);
        internal override void WriteTexel(int x, int y, Color c) => SetPixel(x, y, c);
        internal override Object CloneAsset() { var t = (Texture2D)ShallowCopy(); t.m_Data = (byte[])m_Data.Clone(); return t; }

        // ---- encode / decode ----
        public bool LoadImage(byte[] data) => LoadImage(data, false);
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0) return false;
            StbImageSharp.ImageResult img;
            try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch { img = null; }
            if (img == null || img.Data == null) { Init(8, 8, TextureFormat.RGBA32, m_MipChain); FillMissing(); return false; }
            bool jpg = data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8;
            Init(img.Width, img.Height, jpg ? TextureFormat.RGB24 : TextureFormat.RGBA32, m_MipChain);
            for (int y = 0; y < img.Height; y++)
                for (int x = 0; x < img.Width; x++)
                {
                    int s = ((img.Height - 1 - y) * img.Width + x) * 4;
                    var c = new Color32(img.Data[s], img.Data[s + 1], img.Data[s + 2], img.Data[s + 3]);
                    PixelCodec.Write(m_Data, y * img.Width + x, m_Format, c);
                }
            return true;
        }

        // Unity shows a red question mark for undecodable data; a plain red-white texture stands in.
        void FillMissing() { for (int i = 0; i < 64; i++) PixelCodec.Write(m_Data, i, m_Format, (i + i / 8) % 2 == 0 ? Color.red : Color.white); }

        byte[] TopDown(int comps)
        {
            var r = new byte[m_Width * m_Height * comps];
            for (int y = 0; y < m_Height; y++)
                for (int x = 0; x < m_Width; x++)
                {
                    Color32 c = GetPixel(x, y);
                    int d = ((m_Height - 1 - y) * m_Width + x) * comps;
                    r[d] = c.r; r[d + 1] = c.g; r[d + 2] = c.b;
                    if (comps == 4) r[d + 3] = c.a;
                }
            return r;
        }

        public byte[] EncodeToPNG()
        {
            using var ms = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(TopDown(4), m_Width, m_Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
            return ms.ToArray();
        }
        public byte[] EncodeToJPG() => EncodeToJPG(75);
        public byte[] EncodeToJPG(int quality)
        {
            using var ms = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WriteJpg(TopDown(3), m_Width, m_Height, StbImageWriteSharp.ColorComponents.RedGreenBlue, ms, Math.Clamp(quality, 1, 100));
            return ms.ToArray();
        }
    }
}
