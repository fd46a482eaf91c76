// Stand-in for RenderHeads AVProMovieCapture Mp4Placeholder (the encoded file: a small valid MP4, ftyp + moov with one empty video track).
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace RenderHeads.Media.AVProMovieCapture
{
    internal static class Mp4Placeholder
    {
        const uint Timescale = 1000;

        public static byte[] Build(float seconds, int width, int height)
        {
            uint duration = (uint)Math.Max(0, Math.Round(seconds * Timescale));
            byte[] matrix = U32(0x00010000, 0, 0, 0, 0x00010000, 0, 0, 0, 0x40000000);
            var ftyp = Box("ftyp", Ascii("isom"), U32(0x200), Ascii("isomiso2avc1mp41"));
            var mvhd = Box("mvhd", U32(0, 0, 0, Timescale, duration, 0x00010000), U16(0x0100, 0), U32(0, 0), matrix, new byte[24], U32(2));
            var tkhd = Box("tkhd", U32(0x00000003, 0, 0, 1, 0, duration, 0, 0), U16(0, 0, 0, 0), matrix,
                U32((uint)Math.Max(0, width) << 16, (uint)Math.Max(0, height) << 16));
            var mdhd = Box("mdhd", U32(0, 0, 0, Timescale, duration), U16(0x55C4, 0));
            var hdlr = Box("hdlr", U32(0, 0), Ascii("vide"), U32(0, 0, 0), Ascii("VideoHandler\0"));
            var vmhd = Box("vmhd", U32(0x00000001), U16(0, 0, 0, 0));
            var dinf = Box("dinf", Box("dref", U32(0, 1), Box("url ", U32(0x00000001))));
            var stbl = Box("stbl", Box("stsd", U32(0, 0)), Box("stts", U32(0, 0)), Box("stsc", U32(0, 0)),
                Box("stsz", U32(0, 0, 0)), Box("stco", U32(0, 0)));
            var moov = Box("moov", mvhd, Box("trak", tkhd, Box("mdia", mdhd, hdlr, Box("minf", vmhd, dinf, stbl))));
            return ftyp.Concat(moov).ToArray();
        }

        static byte[] Box(string type, params byte[][] content)
        {
            var ms = new MemoryStream();
            ms.Write(U32((uint)(8 + content.Sum(c => c.Length))));
            ms.Write(Ascii(type));
            foreach (var c in content) ms.Write(c);
            return ms.ToArray();
        }

        static byte[] Ascii(string s) => Encoding.ASCII.GetBytes(s);
        static byte[] U32(params uint[] v) => v.SelectMany(x => new[] { (byte)(x >> 24), (byte)(x >> 16), (byte)(x >> 8), (byte)x }).ToArray();
        static byte[] U16(params ushort[] v) => v.SelectMany(x => new[] { (byte)(x >> 8), (byte)x }).ToArray();
    }
}
