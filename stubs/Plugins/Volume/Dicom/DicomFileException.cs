// Stand-in for fo-dicom 4 DicomFileException (namespace Dicom): a file that is not DICOM or cannot be parsed.
using System;

namespace Dicom
{
    public class DicomFileException : DicomException
    {
        public DicomFileException(string message) : base(message) { }
        public DicomFileException(string message, Exception inner) : base(message, inner) { }
    }
}
