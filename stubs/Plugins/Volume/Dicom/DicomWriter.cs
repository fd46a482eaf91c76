// Stand-in for fo-dicom 4's file writer (namespace Dicom): writes DICOM Part 10 - preamble, "DICM", meta group with its length, then the dataset in implicit or explicit VR little endian with undefined-length sequences.
using System.IO;
using System.Text;

namespace Dicom
{
    internal static class DicomWriter
    {
        const uint Undefined = 0xFFFFFFFF;
        internal const string ImplementationClassUID = "2.25.41198192315405153043423698738067361461";

        internal static void Write(DicomFile file, string path)
        {
            // Deflated and explicit big endian transfer syntaxes are written here as explicit VR
            // little endian, and the meta group is labelled with that syntax. fo-dicom instead
            // encodes the dataset in the syntax the file carries.
            string ts = file.TransferSyntax is null or DicomReader.DeflatedLE or DicomReader.ExplicitBE ? DicomReader.ExplicitLE : file.TransferSyntax;
            var ds = file.Dataset;
            var meta = file.FileMetaInfo.Clone();
            meta.AddOrUpdate<byte>(DicomTag.FileMetaInformationVersion, 0, 1);
            string sopClass = ds.Get<string>(DicomTag.SOPClassUID, meta.Get<string>(DicomTag.MediaStorageSOPClassUID, (string)null));
            string sopInstance = ds.Get<string>(DicomTag.SOPInstanceUID, meta.Get<string>(DicomTag.MediaStorageSOPInstanceUID, (string)null));
            if (sopClass != null) meta.AddOrUpdate(DicomTag.MediaStorageSOPClassUID, sopClass);
            if (sopInstance != null) meta.AddOrUpdate(DicomTag.MediaStorageSOPInstanceUID, sopInstance);
            meta.AddOrUpdate(DicomTag.TransferSyntaxUID, ts);
            if (!meta.Contains(DicomTag.ImplementationClassUID)) meta.AddOrUpdate(DicomTag.ImplementationClassUID, ImplementationClassUID);
            meta.Remove(DicomTag.FileMetaInformationGroupLength);

            using var metaBody = new MemoryStream();
            using (var mw = new BinaryWriter(metaBody, Encoding.ASCII, true)) WriteDataset(mw, meta, true);

            using var output = new MemoryStream();
            using (var w = new BinaryWriter(output, Encoding.ASCII, true))
            {
                w.Write(new byte[128]);
                w.Write(Encoding.ASCII.GetBytes("DICM"));
                w.Write((ushort)0x0002); w.Write((ushort)0x0000); w.Write(Encoding.ASCII.GetBytes("UL")); w.Write((ushort)4); w.Write((uint)metaBody.Length);
                w.Write(metaBody.ToArray());
                WriteDataset(w, ds, ts != DicomReader.ImplicitLE);
            }
            File.WriteAllBytes(path, output.ToArray());
        }

        static void WriteDataset(BinaryWriter w, DicomDataset ds, bool explicitVR)
        {
            foreach (var item in ds.Items.Values)
            {
                if (item.Tag.Element == 0 && item.Tag.Group != 0x0002) continue;   // retired group lengths would be stale
                WriteItem(w, item, explicitVR);
            }
        }

        static void WriteItem(BinaryWriter w, DicomItem item, bool explicitVR)
        {
            w.Write(item.Tag.Group); w.Write(item.Tag.Element);
            if (item.Items != null)
            {
                Header(w, "SQ", Undefined, explicitVR);
                foreach (var child in item.Items)
                {
                    Delimiter(w, 0xE000, Undefined);
                    WriteDataset(w, child, explicitVR);
                    Delimiter(w, 0xE00D, 0);
                }
                Delimiter(w, 0xE0DD, 0);
                return;
            }
            if (item.Fragments != null)
            {
                Header(w, item.VR == "OW" ? "OW" : "OB", Undefined, explicitVR);
                foreach (var fragment in item.Fragments) { Delimiter(w, 0xE000, (uint)fragment.Length); w.Write(fragment); }
                Delimiter(w, 0xE0DD, 0);
                return;
            }
            byte[] value = item.Value ?? new byte[0];
            if (value.Length % 2 == 1) { var padded = new byte[value.Length + 1]; value.CopyTo(padded, 0); padded[^1] = DicomDataset.IsText(item.VR) && item.VR != "UI" ? (byte)' ' : (byte)0; value = padded; }
            string vr = explicitVR && !DicomReader.IsLongVR(item.VR) && value.Length > 0xFFFF ? "UN" : item.VR;
            Header(w, vr, (uint)value.Length, explicitVR);
            w.Write(value);
        }

        static void Header(BinaryWriter w, string vr, uint length, bool explicitVR)
        {
            if (!explicitVR) { w.Write(length); return; }
            w.Write(Encoding.ASCII.GetBytes(vr));
            if (DicomReader.IsLongVR(vr)) { w.Write((ushort)0); w.Write(length); }
            else w.Write((ushort)length);
        }

        static void Delimiter(BinaryWriter w, ushort element, uint length) { w.Write((ushort)0xFFFE); w.Write(element); w.Write(length); }
    }
}
