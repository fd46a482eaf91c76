// Stand-in for UnityVolumeRendering IImageSequenceSeries: one series found by an image sequence importer.
namespace UnityVolumeRendering
{
    public interface IImageSequenceSeries
    {
    }
}
