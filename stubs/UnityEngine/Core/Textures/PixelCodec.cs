// Stand-in for the Unity engine's texel formats: reads and writes one texel of a TextureFormat in a byte buffer.
using System;

namespace UnityEngine.StandIn
{
    internal static class PixelCodec
    {
        /// <summary>
        /// Any format not listed here, block-compressed ones included, is sized and stored as four
        /// 8-bit RGBA bytes per texel, while Unity keeps those formats in their own layouts.
        /// </summary>
        internal static int BytesPerPixel(TextureFormat f) => f switch
        {
            TextureFormat.Alpha8 or TextureFormat.R8 => 1,
            TextureFormat.R16 or TextureFormat.RHalf or TextureFormat.RG16 or TextureFormat.RGB565 or TextureFormat.ARGB4444 or TextureFormat.RGBA4444 => 2,
            TextureFormat.RGB24 => 3,
            TextureFormat.RGHalf or TextureFormat.RFloat or TextureFormat.RG32 => 4,
            TextureFormat.RGB48 => 6,
            TextureFormat.RGBAHalf or TextureFormat.RGFloat or TextureFormat.RGBA64 => 8,
            TextureFormat.RGBAFloat => 16,
            _ => 4
        };

        static float B(byte v) => v / 255f;
        static byte ToB(float v) => (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);
        static float U16(byte[] d, int o) => BitConverter.ToUInt16(d, o) / 65535f;
        static void WU16(byte[] d, int o, float v) => BitConverter.TryWriteBytes(d.AsSpan(o), (ushort)Math.Round(Math.Clamp(v, 0f, 1f) * 65535f));
        static float H(byte[] d, int o) => (float)BitConverter.ToHalf(d, o);
        static void WH(byte[] d, int o, float v) => BitConverter.TryWriteBytes(d.AsSpan(o), (Half)v);
        static float F(byte[] d, int o) => BitConverter.ToSingle(d, o);
        static void WF(byte[] d, int o, float v) => BitConverter.TryWriteBytes(d.AsSpan(o), v);

        internal static Color Read(byte[] d, int index, TextureFormat f)
        {
            int o = index * BytesPerPixel(f);
            switch (f)
            {
                case TextureFormat.Alpha8: return new Color(1, 1, 1, B(d[o]));
                case TextureFormat.R8: return new Color(B(d[o]), 0, 0, 1);
                case TextureFormat.R16: return new Color(U16(d, o), 0, 0, 1);
                case TextureFormat.RG16: return new Color(B(d[o]), B(d[o + 1]), 0, 1);
                case TextureFormat.RGB24: return new Color(B(d[o]), B(d[o + 1]), B(d[o + 2]), 1);
                case TextureFormat.ARGB32: return new Color(B(d[o + 1]), B(d[o + 2]), B(d[o + 3]), B(d[o]));
                case TextureFormat.BGRA32: return new Color(B(d[o + 2]), B(d[o + 1]), B(d[o]), B(d[o + 3]));
                case TextureFormat.RHalf: return new Color(H(d, o), 0, 0, 1);
                case TextureFormat.RGHalf: return new Color(H(d, o), H(d, o + 2), 0, 1);
                case TextureFormat.RGBAHalf: return new Color(H(d, o), H(d, o + 2), H(d, o + 4), H(d, o + 6));
                case TextureFormat.RFloat: return new Color(F(d, o), 0, 0, 1);
                case TextureFormat.RGFloat: return new Color(F(d, o), F(d, o + 4), 0, 1);
                case TextureFormat.RGBAFloat: return new Color(F(d, o), F(d, o + 4), F(d, o + 8), F(d, o + 12));
                case TextureFormat.RG32: return new Color(U16(d, o), U16(d, o + 2), 0, 1);
                case TextureFormat.RGB48: return new Color(U16(d, o), U16(d, o + 2), U16(d, o + 4), 1);
                case TextureFormat.RGBA64: return new Color(U16(d, o), U16(d, o + 2), U16(d, o + 4), U16(d, o + 6));
                default: return new Color(B(d[o]), B(d[o + 1]), B(d[o + 2]), B(d[o + 3]));
            }
        }

        internal static void Write(byte[] d, int index, TextureFormat f, Color c)
        {
            int o = index * BytesPerPixel(f);
            switch (f)
            {
                case TextureFormat.Alpha8: d[o] = ToB(c.a); break;
                case TextureFormat.R8: d[o] = ToB(c.r); break;
                case TextureFormat.R16: WU16(d, o, c.r); break;
                case TextureFormat.RG16: d[o] = ToB(c.r); d[o + 1] = ToB(c.g); break;
                case TextureFormat.RGB24: d[o] = ToB(c.r); d[o + 1] = ToB(c.g); d[o + 2] = ToB(c.b); break;
                case TextureFormat.ARGB32: d[o] = ToB(c.a); d[o + 1] = ToB(c.r); d[o + 2] = ToB(c.g); d[o + 3] = ToB(c.b); break;
                case TextureFormat.BGRA32: d[o] = ToB(c.b); d[o + 1] = ToB(c.g); d[o + 2] = ToB(c.r); d[o + 3] = ToB(c.a); break;
                case TextureFormat.RHalf: WH(d, o, c.r); break;
                case TextureFormat.RGHalf: WH(d, o, c.r); WH(d, o + 2, c.g); break;
                case TextureFormat.RGBAHalf: WH(d, o, c.r); WH(d, o + 2, c.g); WH(d, o + 4, c.b); WH(d, o + 6, c.a); break;
                case TextureFormat.RFloat: WF(d, o, c.r); break;
                case TextureFormat.RGFloat: WF(d, o, c.r); WF(d, o + 4, c.g); break;
                case TextureFormat.RGBAFloat: WF(d, o, c.r); WF(d, o + 4, c.g); WF(d, o + 8, c.b); WF(d, o + 12, c.a); break;
                case TextureFormat.RG32: WU16(d, o, c.r); WU16(d, o + 2, c.g); break;
                case TextureFormat.RGB48: WU16(d, o, c.r); WU16(d, o + 2, c.g); WU16(d, o + 4, c.b); break;
                case TextureFormat.RGBA64: WU16(d, o, c.r); WU16(d, o + 2, c.g); WU16(d, o + 4, c.b); WU16(d, o + 6, c.a); break;
                default: d[o] = ToB(c.r); d[o + 1] = ToB(c.g); d[o + 2] = ToB(c.b); d[o + 3] = ToB(c.a); break;
            }
        }
    }
}
