// Stand-in for UnityVolumeRendering's NIfTI importer: reads NIfTI-1 (.nii single file, or .hdr/.img pair; raw or gzipped; either byte order) - dim, datatype, pixdim, vox_offset, scl_slope/scl_inter, spatial units - into a dataset (first volume of 4D data).
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using UnityEngine;

namespace UnityVolumeRendering
{
    internal sealed class NiftiImporter : IImageFileImporter
    {
        /// <summary>The dataset, or null (with the reason logged) when the file cannot be read.</summary>
        public VolumeDataset Import(string filePath)
        {
            try { return Read(filePath); }
            catch (Exception e) { Debug.LogError($"NIfTI import failed: {e.Message}"); return null; }
        }

        static VolumeDataset Read(string filePath)
        {
            byte[] header = ReadMaybeGzipped(filePath);
            if (header.Length < 348) throw new InvalidDataException($"Not a NIfTI file (too short): {filePath}");
            bool bigEndian;
            if (BinaryPrimitives.ReadInt32LittleEndian(header) == 348) bigEndian = false;
            else if (BinaryPrimitives.ReadInt32BigEndian(header) == 348) bigEndian = true;
            else if (BinaryPrimitives.ReadInt32LittleEndian(header) == 540 || BinaryPrimitives.ReadInt32BigEndian(header) == 540)
                throw new NotSupportedException($"NIfTI-2 files are not supported: {filePath}");
            else throw new InvalidDataException($"Not a NIfTI file (sizeof_hdr is not 348): {filePath}");

            short I16(int o) => bigEndian ? BinaryPrimitives.ReadInt16BigEndian(header.AsSpan(o)) : BinaryPrimitives.ReadInt16LittleEndian(header.AsSpan(o));
            float F32(int o) => bigEndian ? BinaryPrimitives.ReadSingleBigEndian(header.AsSpan(o)) : BinaryPrimitives.ReadSingleLittleEndian(header.AsSpan(o));

            int rank = I16(40);
            if (rank < 1 || rank > 7) throw new InvalidDataException($"NIfTI dim[0] is {rank}: {filePath}");
            int Dim(int i) => i <= rank ? Math.Max(1, (int)I16(40 + 2 * i)) : 1;
            int dimX = Dim(1), dimY = Dim(2), dimZ = Dim(3);
            VoxelType type = I16(70) switch
            {
                2 => VoxelType.UInt8, 4 => VoxelType.Int16, 8 => VoxelType.Int32, 16 => VoxelType.Float32, 64 => VoxelType.Float64,
                256 => VoxelType.Int8, 512 => VoxelType.UInt16, 768 => VoxelType.UInt32, 1024 => VoxelType.Int64, 1280 => VoxelType.UInt64,
                var other => throw new NotSupportedException($"NIfTI datatype {other} is not supported: {filePath}")
            };
            float Spacing(int i) { float p = Math.Abs(F32(76 + 4 * i)); return p > 0f && float.IsFinite(p) ? p : 1f; }
            float unitToMm = (header[123] & 7) switch { 1 => 1000f, 3 => 0.001f, _ => 1f };
            float slope = F32(112), intercept = F32(116);
            string magic = System.Text.Encoding.ASCII.GetString(header, 344, 3);

            byte[] voxels = header;
            long offset = (long)F32(108);
            if (magic != "n+1")   // header/image pair (or Analyze): the data is in the .img beside the .hdr
            {
                string img = ImagePath(filePath);
                voxels = ReadMaybeGzipped(img);
            }
            else if (offset < 348) offset = 352;

            float[] data = RawVoxels.ToFloat(voxels, offset, checked(dimX * dimY * dimZ), type, bigEndian);
            if (slope != 0f && float.IsFinite(slope) && float.IsFinite(intercept) && (slope != 1f || intercept != 0f))
                for (int i = 0; i < data.Length; i++) data[i] = data[i] * slope + intercept;

            var dataset = ScriptableObject.CreateInstance<VolumeDataset>();
            dataset.datasetName = BaseName(filePath);
            dataset.filePath = filePath;
            dataset.data = data;
            dataset.dimX = dimX; dataset.dimY = dimY; dataset.dimZ = dimZ;
            dataset.scale = new Vector3(dimX * Spacing(1), dimY * Spacing(2), dimZ * Spacing(3)) * unitToMm / 1000f;
            return dataset;
        }

        static string ImagePath(string headerPath)
        {
            string basePath = headerPath.EndsWith(".gz", StringComparison.OrdinalIgnoreCase) ? headerPath[..^3] : headerPath;
            basePath = Path.ChangeExtension(basePath, ".img");
            if (File.Exists(basePath)) return basePath;
            if (File.Exists(basePath + ".gz")) return basePath + ".gz";
            throw new FileNotFoundException($"NIfTI image file not found for header {headerPath}", basePath);
        }

        static string BaseName(string path)
        {
            string name = Path.GetFileName(path);
            if (name.EndsWith(".gz", StringComparison.OrdinalIgnoreCase)) name = name[..^3];
            return Path.GetFileNameWithoutExtension(name);
        }

        internal static byte[] ReadMaybeGzipped(string path)
        {
            byte[] bytes = File.ReadAllBytes(path);
            if (bytes.Length < 2 || bytes[0] != 0x1F || bytes[1] != 0x8B) return bytes;
            using var output = new MemoryStream();
            using (var gz = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress)) gz.CopyTo(output);
            return output.ToArray();
        }
    }
}
