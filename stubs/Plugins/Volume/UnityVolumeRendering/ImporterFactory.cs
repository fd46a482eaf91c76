// Stand-in for UnityVolumeRendering ImporterFactory: the importer for a format; for ImageFileFormat.Unknown, one that recognises NIfTI or NRRD from the file's content (and returns null for anything else).
using System;
using System.IO;
using System.IO.Compression;
using UnityEngine;

namespace UnityVolumeRendering
{
    public static class ImporterFactory
    {
        public static IImageSequenceImporter CreateImageSequenceImporter(ImageSequenceFormat format) => format switch
        {
            ImageSequenceFormat.DICOM => new DICOMImporter(),
            _ => throw new NotSupportedException($"Unsupported image sequence format: {format}")
        };

        /// <summary>
        /// This stub returns a content-sniffing importer for any other format, including Unknown.
        /// UnityVolumeRendering instead logs an error and returns null when it has no importer for
        /// the format.
        /// </summary>
        public static IImageFileImporter CreateImageFileImporter(ImageFileFormat format) => format switch
        {
            ImageFileFormat.NIFTI => new NiftiImporter(),
            ImageFileFormat.NRRD => new NRRDImporter(),
            _ => new ContentSniffingImporter()
        };

        sealed class ContentSniffingImporter : IImageFileImporter
        {
            public VolumeDataset Import(string filePath)
            {
                var head = new byte[352];
                int read;
                using (var stream = File.OpenRead(filePath))
                {
                    Stream s = stream;
                    if (stream.ReadByte() == 0x1F && stream.ReadByte() == 0x8B) { stream.Position = 0; s = new GZipStream(stream, CompressionMode.Decompress); }
                    else stream.Position = 0;
                    read = s.ReadAtLeast(head, head.Length, false);
                }
                if (read >= 4 && head[0] == 'N' && head[1] == 'R' && head[2] == 'R' && head[3] == 'D') return new NRRDImporter().Import(filePath);
                if (read >= 348 && (BitConverter.ToInt32(head, 0) == 348 || BitConverter.ToInt32(head, 0) == 0x5C010000)) return new NiftiImporter().Import(filePath);
                Debug.LogError($"Unrecognised volume file format: {filePath}");
                return null;
            }
        }
    }
}
