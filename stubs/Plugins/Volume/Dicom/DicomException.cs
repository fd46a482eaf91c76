// Stand-in for fo-dicom 4 DicomException (namespace Dicom): base of the errors the DICOM code raises.
using System;

namespace Dicom
{
    public class DicomException : Exception
    {
        public DicomException(string message) : base(message) { }
        public DicomException(string message, Exception inner) : base(message, inner) { }
    }
}
