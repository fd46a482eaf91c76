// Stand-in for fo-dicom 4 DicomDataException (namespace Dicom): a missing tag or value asked of a dataset.
namespace Dicom
{
    public class DicomDataException : DicomException
    {
        public DicomDataException(string message) : base(message) { }
    }
}
