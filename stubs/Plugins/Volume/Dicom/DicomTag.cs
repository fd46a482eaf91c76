// Stand-in for fo-dicom 4 DicomTag (namespace Dicom): a (group,element) pair; the tags the app and the importer use, with their VRs.
using System;
using System.Collections.Generic;

namespace Dicom
{
    /// <summary>
    /// Only the tags declared below exist in this stub, and they alone feed the VR table.
    /// fo-dicom's DicomTag defines every standard tag and looks VRs up in its dictionary. This
    /// class also carries no private creator, which fo-dicom's DicomTag does.
    /// </summary>
    public sealed class DicomTag : IEquatable<DicomTag>, IComparable<DicomTag>
    {
        // VR of each known tag, for implicit-VR reading and for AddOrUpdate. Declared before the tags that fill it.
        static readonly Dictionary<uint, string> s_VR = new Dictionary<uint, string>();

        public DicomTag(ushort group, ushort element) { Group = group; Element = element; }
        public ushort Group { get; }
        public ushort Element { get; }

        static DicomTag T(ushort g, ushort e, string vr) { s_VR[(uint)(g << 16 | e)] = vr; return new DicomTag(g, e); }

        // Value representation from the table; group lengths are UL; private and unknown tags have none (read as UN).
        internal static string VROf(DicomTag tag) =>
            s_VR.TryGetValue((uint)(tag.Group << 16 | tag.Element), out var vr) ? vr : tag.Element == 0 ? "UL" : null;

        // File meta group.
        internal static readonly DicomTag FileMetaInformationGroupLength = T(0x0002, 0x0000, "UL");
        internal static readonly DicomTag FileMetaInformationVersion = T(0x0002, 0x0001, "OB");
        internal static readonly DicomTag MediaStorageSOPClassUID = T(0x0002, 0x0002, "UI");
        internal static readonly DicomTag MediaStorageSOPInstanceUID = T(0x0002, 0x0003, "UI");
        internal static readonly DicomTag TransferSyntaxUID = T(0x0002, 0x0010, "UI");
        internal static readonly DicomTag ImplementationClassUID = T(0x0002, 0x0012, "UI");
        internal static readonly DicomTag ImplementationVersionName = T(0x0002, 0x0013, "SH");

        // Identification, study and series.
        internal static readonly DicomTag SpecificCharacterSet = T(0x0008, 0x0005, "CS");
        internal static readonly DicomTag SOPClassUID = T(0x0008, 0x0016, "UI");
        internal static readonly DicomTag SOPInstanceUID = T(0x0008, 0x0018, "UI");
        internal static readonly DicomTag StudyDate = T(0x0008, 0x0020, "DA");
        internal static readonly DicomTag SeriesDate = T(0x0008, 0x0021, "DA");
        internal static readonly DicomTag AcquisitionDate = T(0x0008, 0x0022, "DA");
        internal static readonly DicomTag ContentDate = T(0x0008, 0x0023, "DA");
        internal static readonly DicomTag StudyTime = T(0x0008, 0x0030, "TM");
        internal static readonly DicomTag SeriesTime = T(0x0008, 0x0031, "TM");
        internal static readonly DicomTag AcquisitionTime = T(0x0008, 0x0032, "TM");
        internal static readonly DicomTag ContentTime = T(0x0008, 0x0033, "TM");
        public static readonly DicomTag AccessionNumber = T(0x0008, 0x0050, "SH");
        internal static readonly DicomTag Modality = T(0x0008, 0x0060, "CS");
        public static readonly DicomTag InstitutionName = T(0x0008, 0x0080, "LO");
        public static readonly DicomTag InstitutionAddress = T(0x0008, 0x0081, "ST");
        public static readonly DicomTag ReferringPhysicianName = T(0x0008, 0x0090, "PN");
        internal static readonly DicomTag StationName = T(0x0008, 0x1010, "SH");
        public static readonly DicomTag StudyDescription = T(0x0008, 0x1030, "LO");
        public static readonly DicomTag SeriesDescription = T(0x0008, 0x103E, "LO");
        internal static readonly DicomTag InstitutionalDepartmentName = T(0x0008, 0x1040, "LO");
        public static readonly DicomTag PhysiciansOfRecord = T(0x0008, 0x1048, "PN");
        public static readonly DicomTag PerformingPhysicianName = T(0x0008, 0x1050, "PN");
        internal static readonly DicomTag NameOfPhysiciansReadingStudy = T(0x0008, 0x1060, "PN");
        public static readonly DicomTag OperatorsName = T(0x0008, 0x1070, "PN");

        // Patient.
        public static readonly DicomTag PatientName = T(0x0010, 0x0010, "PN");
        public static readonly DicomTag PatientID = T(0x0010, 0x0020, "LO");
        public static readonly DicomTag PatientBirthDate = T(0x0010, 0x0030, "DA");
        public static readonly DicomTag PatientBirthTime = T(0x0010, 0x0032, "TM");
        public static readonly DicomTag PatientSex = T(0x0010, 0x0040, "CS");
        internal static readonly DicomTag OtherPatientIDs = T(0x0010, 0x1000, "LO");
        public static readonly DicomTag OtherPatientNames = T(0x0010, 0x1001, "PN");
        public static readonly DicomTag PatientAge = T(0x0010, 0x1010, "AS");
        public static readonly DicomTag PatientSize = T(0x0010, 0x1020, "DS");
        public static readonly DicomTag PatientWeight = T(0x0010, 0x1030, "DS");
        public static readonly DicomTag PatientAddress = T(0x0010, 0x1040, "LO");
        public static readonly DicomTag PatientMotherBirthName = T(0x0010, 0x1060, "PN");
        public static readonly DicomTag MedicalRecordLocatorRETIRED = T(0x0010, 0x1090, "LO");
        public static readonly DicomTag PatientTelephoneNumbers = T(0x0010, 0x2154, "SH");
        public static readonly DicomTag Occupation = T(0x0010, 0x2180, "SH");
        public static readonly DicomTag AdditionalPatientHistory = T(0x0010, 0x21B0, "LT");
        internal static readonly DicomTag PatientComments = T(0x0010, 0x4000, "LT");
        internal static readonly DicomTag PatientIdentityRemoved = T(0x0012, 0x0062, "CS");
        internal static readonly DicomTag DeidentificationMethod = T(0x0012, 0x0063, "LO");

        // Acquisition, geometry and pixels.
        public static readonly DicomTag SliceThickness = T(0x0018, 0x0050, "DS");
        internal static readonly DicomTag DeviceSerialNumber = T(0x0018, 0x1000, "LO");
        internal static readonly DicomTag ProtocolName = T(0x0018, 0x1030, "LO");
        internal static readonly DicomTag StudyInstanceUID = T(0x0020, 0x000D, "UI");
        public static readonly DicomTag SeriesInstanceUID = T(0x0020, 0x000E, "UI");
        public static readonly DicomTag StudyID = T(0x0020, 0x0010, "SH");
        internal static readonly DicomTag SeriesNumber = T(0x0020, 0x0011, "IS");
        internal static readonly DicomTag InstanceNumber = T(0x0020, 0x0013, "IS");
        public static readonly DicomTag ImagePositionPatient = T(0x0020, 0x0032, "DS");
        internal static readonly DicomTag ImageOrientationPatient = T(0x0020, 0x0037, "DS");
        internal static readonly DicomTag FrameOfReferenceUID = T(0x0020, 0x0052, "UI");
        internal static readonly DicomTag SliceLocation = T(0x0020, 0x1041, "DS");
        internal static readonly DicomTag SamplesPerPixel = T(0x0028, 0x0002, "US");
        internal static readonly DicomTag PhotometricInterpretation = T(0x0028, 0x0004, "CS");
        internal static readonly DicomTag PlanarConfiguration = T(0x0028, 0x0006, "US");
        internal static readonly DicomTag NumberOfFrames = T(0x0028, 0x0008, "IS");
        public static readonly DicomTag Rows = T(0x0028, 0x0010, "US");
        public static readonly DicomTag Columns = T(0x0028, 0x0011, "US");
        public static readonly DicomTag PixelSpacing = T(0x0028, 0x0030, "DS");
        internal static readonly DicomTag BitsAllocated = T(0x0028, 0x0100, "US");
        internal static readonly DicomTag BitsStored = T(0x0028, 0x0101, "US");
        internal static readonly DicomTag HighBit = T(0x0028, 0x0102, "US");
        internal static readonly DicomTag PixelRepresentation = T(0x0028, 0x0103, "US");
        internal static readonly DicomTag WindowCenter = T(0x0028, 0x1050, "DS");
        internal static readonly DicomTag WindowWidth = T(0x0028, 0x1051, "DS");
        internal static readonly DicomTag RescaleIntercept = T(0x0028, 0x1052, "DS");
        internal static readonly DicomTag RescaleSlope = T(0x0028, 0x1053, "DS");
        internal static readonly DicomTag PixelData = T(0x7FE0, 0x0010, "OW");

        public bool Equals(DicomTag other) => other is not null && other.Group == Group && other.Element == Element;
        public override bool Equals(object obj) => Equals(obj as DicomTag);
        public override int GetHashCode() => Group << 16 | Element;
        public int CompareTo(DicomTag other) => ((uint)(Group << 16 | Element)).CompareTo((uint)(other.Group << 16 | other.Element));
        public static bool operator ==(DicomTag a, DicomTag b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(DicomTag a, DicomTag b) => !(a == b);
        public override string ToString() => $"({Group:X4},{Element:X4})";
    }
}
