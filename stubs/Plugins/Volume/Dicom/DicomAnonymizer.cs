// Stand-in for fo-dicom 4 DicomAnonymizer (namespace Dicom): de-identifies a copy of a file after the DICOM basic profile - identifying attributes emptied or removed, private tags removed, instance UIDs replaced (the same UID always maps to the same new one).
using System;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;

namespace Dicom
{
    public class DicomAnonymizer
    {
        static readonly DicomTag[] s_Empty =
        {
            DicomTag.PatientName, DicomTag.PatientID, DicomTag.PatientBirthDate, DicomTag.PatientSex, DicomTag.StudyDate, DicomTag.StudyTime,
            DicomTag.ReferringPhysicianName, DicomTag.StudyID, DicomTag.AccessionNumber
        };
        /// <summary>
        /// These are the only attributes this stub removes. fo-dicom's basic profile names many
        /// more tags, so any identifying attribute missing from s_Empty and s_Remove passes through
        /// unchanged here.
        /// </summary>
        static readonly DicomTag[] s_Remove =
        {
            DicomTag.PatientAge, DicomTag.PatientSize, DicomTag.PatientWeight, DicomTag.PatientAddress, DicomTag.PatientMotherBirthName,
            DicomTag.MedicalRecordLocatorRETIRED, DicomTag.PatientTelephoneNumbers, DicomTag.OtherPatientNames, DicomTag.OtherPatientIDs,
            DicomTag.PatientBirthTime, DicomTag.Occupation, DicomTag.AdditionalPatientHistory, DicomTag.PatientComments,
            DicomTag.InstitutionName, DicomTag.InstitutionAddress, DicomTag.InstitutionalDepartmentName, DicomTag.StationName,
            DicomTag.DeviceSerialNumber, DicomTag.PhysiciansOfRecord, DicomTag.PerformingPhysicianName, DicomTag.NameOfPhysiciansReadingStudy,
            DicomTag.OperatorsName, DicomTag.StudyDescription, DicomTag.SeriesDescription, DicomTag.ProtocolName,
            DicomTag.SeriesDate, DicomTag.SeriesTime, DicomTag.AcquisitionDate, DicomTag.AcquisitionTime, DicomTag.ContentDate, DicomTag.ContentTime
        };
        static readonly DicomTag[] s_ReplaceUID = { DicomTag.StudyInstanceUID, DicomTag.SeriesInstanceUID, DicomTag.SOPInstanceUID, DicomTag.FrameOfReferenceUID };

        /// <summary>Returns an anonymized copy of the file; the original is left unchanged.</summary>
        public DicomFile Anonymize(DicomFile file)
        {
            var dataset = file.Dataset.Clone();
            AnonymizeDataset(dataset);
            dataset.AddOrUpdate(DicomTag.PatientIdentityRemoved, "YES");
            dataset.AddOrUpdate(DicomTag.DeidentificationMethod, "DICOM PS3.15 Basic Application Confidentiality Profile");
            var meta = file.FileMetaInfo.Clone();
            string sopInstance = dataset.Get<string>(DicomTag.SOPInstanceUID, (string)null);
            if (sopInstance != null) meta.AddOrUpdate(DicomTag.MediaStorageSOPInstanceUID, sopInstance);
            return new DicomFile(meta, dataset, file.TransferSyntax);
        }

        static void AnonymizeDataset(DicomDataset dataset)
        {
            foreach (var tag in dataset.Items.Keys.Where(t => t.Group % 2 == 1).ToList()) dataset.Remove(tag);
            foreach (var tag in s_Remove) dataset.Remove(tag);
            foreach (var tag in s_Empty.Where(dataset.Contains)) dataset.AddOrUpdate(tag, "");
            foreach (var tag in s_ReplaceUID)
            {
                string uid = dataset.Get<string>(tag, (string)null);
                if (uid != null) dataset.AddOrUpdate(tag, DerivedUID(uid));
            }
            foreach (var item in dataset.Items.Values.Where(i => i.Items != null))
                foreach (var child in item.Items) AnonymizeDataset(child);
        }

        // A UUID-derived UID (root 2.25) from a one-way hash of the original.
        static string DerivedUID(string uid)
        {
            // Each new UID here is a hash of the old one, so the same input gives the same UID
            // across runs and anonymizer instances. fo-dicom instead generates fresh UIDs and
            // keeps its own per-anonymizer map of replacements.
            byte[] hash = SHA256.HashData(Encoding.ASCII.GetBytes("anonymized:" + uid));
            return "2.25." + new BigInteger(hash.AsSpan(0, 16), isUnsigned: true, isBigEndian: true);
        }
    }
}
