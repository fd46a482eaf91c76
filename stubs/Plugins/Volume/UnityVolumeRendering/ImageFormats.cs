// Stand-in for UnityVolumeRendering ImageSequenceFormat and ImageFileFormat: the formats the importer factory accepts.
namespace UnityVolumeRendering
{
    public enum ImageSequenceFormat { DICOM }

    public enum ImageFileFormat { NRRD, NIFTI, Unknown }
}
