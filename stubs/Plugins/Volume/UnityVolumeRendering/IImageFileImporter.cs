// Stand-in for UnityVolumeRendering IImageFileImporter: imports a single volume file as a dataset.
namespace UnityVolumeRendering
{
    public interface IImageFileImporter
    {
        VolumeDataset Import(string filePath);
    }
}
