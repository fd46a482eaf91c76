// Stand-in for UnityVolumeRendering IImageSequenceImporter: groups image files into series and imports one series as a dataset.
using System.Collections.Generic;

namespace UnityVolumeRendering
{
    public interface IImageSequenceImporter
    {
        IEnumerable<IImageSequenceSeries> LoadSeries(IEnumerable<string> files);
        VolumeDataset ImportSeries(IImageSequenceSeries series);
    }
}
