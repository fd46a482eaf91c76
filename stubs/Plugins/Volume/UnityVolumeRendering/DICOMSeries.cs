// Stand-in for UnityVolumeRendering's DICOM series: the opened files of one SeriesInstanceUID, in slice order.
using System.Collections.Generic;
using Dicom;

namespace UnityVolumeRendering
{
    internal sealed class DICOMSeries : IImageSequenceSeries
    {
        internal string seriesUID;
        internal readonly List<(string path, DicomFile file)> slices = new List<(string path, DicomFile file)>();
    }
}
