// Stand-in for fo-dicom 4 DicomItem (namespace Dicom): one attribute of a dataset - raw value bytes (little endian), a sequence of item datasets, or the fragments of encapsulated pixel data.
using System.Collections.Generic;
using System.Linq;

namespace Dicom
{
    internal sealed class DicomItem
    {
        internal DicomTag Tag;
        internal string VR;
        internal byte[] Value;                  // plain element
        internal List<DicomDataset> Items;      // sequence (VR SQ)
        internal List<byte[]> Fragments;        // encapsulated pixel data (basic offset table first)

        internal DicomItem Clone() => new DicomItem
        {
            Tag = Tag, VR = VR, Value = (byte[])Value?.Clone(),
            Items = Items?.Select(d => d.Clone()).ToList(),
            Fragments = Fragments?.Select(f => (byte[])f.Clone()).ToList()
        };
    }
}
