// Stand-in for fo-dicom 4 DicomFile (namespace Dicom): a DICOM Part 10 file - file meta information plus dataset - opened from and saved to disk.
namespace Dicom
{
    public class DicomFile
    {
        internal DicomFile(DicomDataset fileMetaInfo, DicomDataset dataset, string transferSyntax)
        {
            FileMetaInfo = fileMetaInfo;
            Dataset = dataset;
            TransferSyntax = transferSyntax;
        }

        public DicomDataset Dataset { get; }
        internal DicomDataset FileMetaInfo { get; }
        internal string TransferSyntax { get; }

        /// <summary>Reads the file; throws DicomFileException when it is not DICOM or cannot be parsed.</summary>
        public static DicomFile Open(string fileName) => DicomReader.ReadFile(fileName);

        /// <summary>Writes the file as DICOM Part 10 in its transfer syntax (explicit VR little endian for deflated input).</summary>
        public void Save(string fileName) => DicomWriter.Write(this, fileName);
    }
}
