// Stand-in for UnityEngine.Texture3D (Unity engine): a volume texture keeping its texels in its format's byte layout.
using System;
using Unity.Collections;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Texture3D : Texture
    {
        int m_Width, m_Height, m_Depth;
        TextureFormat m_Format;
        internal byte[] m_Data;

        /// <summary>
        /// mipChain is ignored: the buffer holds level 0 only, while Unity also allocates the
        /// smaller mip levels when it is true.
        /// </summary>
        public Texture3D(int width, int height, int depth, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = width; m_Height = height; m_Depth = depth; m_Format = textureFormat;
            m_Data = new byte[checked(width * height * depth * PixelCodec.BytesPerPixel(textureFormat))];
        }

        public override int width { get => m_Width; set => throw new NotSupportedException(); }
        public override int height { get => m_Height; set => throw new NotSupportedException(); }
        public int depth => m_Depth;
        public TextureFormat format => m_Format;

        public Color GetPixel(int x, int y, int z) => PixelCodec.Read(m_Data, Index(x, y, z), m_Format);
        public void SetPixel(int x, int y, int z, Color c) => PixelCodec.Write(m_Data, Index(x, y, z), m_Format, c);
        int Index(int x, int y, int z) =>
            (Math.Clamp(z, 0, m_Depth - 1) * m_Height + Math.Clamp(y, 0, m_Height - 1)) * m_Width + Math.Clamp(x, 0, m_Width - 1);

        public Color[] GetPixels() => GetPixels(0);
        /// <summary>
        /// miplevel is ignored here and in SetPixels and the pixel-data methods, so level 0 is
        /// always used.
        /// </summary>
        public Color[] GetPixels(int miplevel)
        {
            int n = m_Width * m_Height * m_Depth;
            var r = new Color[n];
            for (int i = 0; i < n; i++) r[i] = PixelCodec.Read(m_Data, i, m_Format);
            return r;
        }
        public void SetPixels(Color[] colors) => SetPixels(colors, 0);
        public void SetPixels(Color[] colors, int miplevel)
        {
            int n = m_Width * m_Height * m_Depth;
            if (colors == null || colors.Length != n) throw new ArgumentException("SetPixels: array size does not match the texture");
            for (int i = 0; i < n; i++) PixelCodec.Write(m_Data, i, m_Format, colors[i]);
        }
        public Color32[] GetPixels32() { var p = GetPixels(); var r = new Color32[p.Length]; for (int i = 0; i < p.Length; i++) r[i] = p[i]; return r; }
        public void SetPixels32(Color32[] colors) { var c = new Color[colors.Length]; for (int i = 0; i < c.Length; i++) c[i] = colors[i]; SetPixels(c); }

        public NativeArray<T> GetPixelData<T>(int mipLevel) where T : struct =>
            new NativeArray<T>(m_Data, 0, m_Data.Length / System.Runtime.InteropServices.Marshal.SizeOf<T>());
        public void SetPixelData<T>(T[] data, int mipLevel, int sourceDataStartIndex = 0) where T : struct
        {
            var bytes = System.Runtime.InteropServices.MemoryMarshal.AsBytes(data.AsSpan(sourceDataStartIndex));
            if (bytes.Length < m_Data.Length) throw new ArgumentException("SetPixelData: not enough data for the texture");
            bytes.Slice(0, m_Data.Length).CopyTo(m_Data);
        }
        public void SetPixelData<T>(NativeArray<T> data, int mipLevel, int sourceDataStartIndex = 0) where T : struct => SetPixelData(data.ToArray(), mipLevel, sourceDataStartIndex);
        public void Apply() { }
        /// <summary>
        /// Uploads nothing and ignores makeNoLongerReadable, so the texels stay readable here,
        /// unlike Unity.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
        internal override Object CloneAsset() { var t = (Texture3D)ShallowCopy(); t.m_Data = (byte[])m_Data.Clone(); return t; }
    }
}
