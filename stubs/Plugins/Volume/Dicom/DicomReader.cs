// Stand-in for fo-dicom 4's file reader (namespace Dicom): parses DICOM Part 10 files (preamble, "DICM", explicit-VR meta group, then the dataset in implicit or explicit VR little endian, deflated, or encapsulated) and raw datasets without a preamble.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Dicom
{
    internal sealed class DicomReader
    {
        internal const string ImplicitLE = "1.2.840.10008.1.2", ExplicitLE = "1.2.840.10008.1.2.1",
            DeflatedLE = "1.2.840.10008.1.2.1.99", ExplicitBE = "1.2.840.10008.1.2.2";
        const uint Undefined = 0xFFFFFFFF;

        readonly byte[] b;
        int pos;

        DicomReader(byte[] bytes, int start) { b = bytes; pos = start; }

        internal static bool IsLongVR(string vr) => vr is "OB" or "OD" or "OF" or "OL" or "OV" or "OW" or "SQ" or "SV" or "UC" or "UN" or "UR" or "UT" or "UV";
        static bool IsVR(string vr) => IsLongVR(vr) || DicomDataset.IsText(vr) || vr is "AT" or "FL" or "FD" or "SL" or "SS" or "UL" or "US";

        internal static DicomFile ReadFile(string path)
        {
            byte[] bytes = File.ReadAllBytes(path);
            int start;
            if (bytes.Length >= 132 && bytes[128] == 'D' && bytes[129] == 'I' && bytes[130] == 'C' && bytes[131] == 'M') start = 132;
            else if (bytes.Length >= 8 && (BitConverter.ToUInt16(bytes, 0) is 0x0002 or 0x0008)) start = 0;   // dataset without preamble
            else throw new DicomFileException($"Not a valid DICOM file: {path}");

            try
            {
                var r = new DicomReader(bytes, start);
                var meta = new DicomDataset();
                while (r.pos + 8 <= bytes.Length && BitConverter.ToUInt16(bytes, r.pos) == 0x0002) meta.Add(r.ReadItem(true));
                string ts = meta.Get<string>(DicomTag.TransferSyntaxUID, (string)null) ?? (r.LooksExplicit() ? ExplicitLE : ImplicitLE);
                // Big endian datasets are rejected in this stub. fo-dicom reads that transfer
                // syntax.
                if (ts == ExplicitBE) throw new DicomFileException("Explicit VR Big Endian transfer syntax is not supported");
                if (ts == DeflatedLE)
                {
                    using var inflated = new MemoryStream();
                    using (var z = new DeflateStream(new MemoryStream(bytes, r.pos, bytes.Length - r.pos), CompressionMode.Decompress)) z.CopyTo(inflated);
                    r = new DicomReader(inflated.ToArray(), 0);
                }
                var dataset = new DicomDataset();
                r.ReadDataset(dataset, r.b.Length, ts != ImplicitLE);
                if (meta.Items.Count == 0 && dataset.Items.Count == 0) throw new DicomFileException($"Not a valid DICOM file: {path}");
                return new DicomFile(meta, dataset, ts);
            }
            catch (Exception e) when (e is not DicomException)
            {
                throw new DicomFileException($"Unable to parse DICOM file {path}: {e.Message}", e);
            }
        }

        bool LooksExplicit() => pos + 6 <= b.Length && IsVR(Encoding.ASCII.GetString(b, pos + 4, 2));

        ushort U16() { var v = BitConverter.ToUInt16(b, pos); pos += 2; return v; }
        uint U32() { var v = BitConverter.ToUInt32(b, pos); pos += 4; return v; }

        void ReadDataset(DicomDataset ds, long end, bool explicitVR)
        {
            while (pos < end && pos + 8 <= b.Length)
            {
                ushort g = BitConverter.ToUInt16(b, pos), e = BitConverter.ToUInt16(b, pos + 2);
                if (g == 0xFFFE && e == 0xE00D) { pos += 8; return; }   // item delimitation
                if (g == 0xFFFE && e == 0xE0DD) { pos += 8; return; }   // stray sequence delimitation
                ds.Add(ReadItem(explicitVR));
            }
        }

        DicomItem ReadItem(bool explicitVR)
        {
            var tag = new DicomTag(U16(), U16());
            string vr;
            uint length;
            if (explicitVR)
            {
                vr = Encoding.ASCII.GetString(b, pos, 2);
                pos += 2;
                if (IsLongVR(vr)) { pos += 2; length = U32(); }
                else if (IsVR(vr)) length = U16();
                else throw new DicomFileException($"Invalid VR '{vr}' at tag {tag}");
            }
            else
            {
                length = U32();
                // Implicit VR comes only from DicomTag's short table, so every tag outside it is
                // read as UN here. fo-dicom would resolve the VR from its full dictionary.
                vr = DicomTag.VROf(tag) ?? "UN";
            }

            if (length == Undefined)
            {
                if (tag == DicomTag.PixelData) return new DicomItem { Tag = tag, VR = explicitVR ? vr : "OB", Fragments = ReadFragments() };
                // A sequence; an explicit UN of undefined length holds implicit-VR items.
                return new DicomItem { Tag = tag, VR = "SQ", Items = ReadSequence(Undefined, explicitVR && vr != "UN") };
            }
            if (vr == "SQ") return new DicomItem { Tag = tag, VR = vr, Items = ReadSequence(length, explicitVR) };
            if (pos + (long)length > b.Length) throw new DicomFileException($"Value of {tag} runs past the end of the file");
            var value = new byte[length];
            Buffer.BlockCopy(b, pos, value, 0, (int)length);
            pos += (int)length;
            return new DicomItem { Tag = tag, VR = vr, Value = value };
        }

        System.Collections.Generic.List<DicomDataset> ReadSequence(uint length, bool explicitVR)
        {
            var items = new System.Collections.Generic.List<DicomDataset>();
            long end = length == Undefined ? long.MaxValue : pos + (long)length;
            while (pos < end && pos + 8 <= b.Length)
            {
                ushort g = U16(), e = U16();
                uint itemLength = U32();
                if (g == 0xFFFE && e == 0xE0DD) break;
                if (g != 0xFFFE || e != 0xE000) throw new DicomFileException($"Expected a sequence item, found ({g:X4},{e:X4})");
                var item = new DicomDataset();
                ReadDataset(item, itemLength == Undefined ? long.MaxValue : pos + (long)itemLength, explicitVR);
                items.Add(item);
            }
            return items;
        }

        System.Collections.Generic.List<byte[]> ReadFragments()
        {
            var fragments = new System.Collections.Generic.List<byte[]>();
            while (pos + 8 <= b.Length)
            {
                ushort g = U16(), e = U16();
                uint length = U32();
                if (g == 0xFFFE && e == 0xE0DD) break;
                if (g != 0xFFFE || e != 0xE000 || pos + (long)length > b.Length) throw new DicomFileException("Malformed encapsulated pixel data");
                fragments.Add(b.AsSpan(pos, (int)length).ToArray());
                pos += (int)length;
            }
            return fragments;
        }
    }
}
