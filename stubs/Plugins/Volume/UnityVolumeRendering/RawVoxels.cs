// Stand-in for UnityVolumeRendering's raw voxel decoding (shared by the NIfTI and NRRD importers): typed samples, either byte order, to floats.
using System;
using System.Buffers.Binary;
using System.IO;

namespace UnityVolumeRendering
{
    internal enum VoxelType { Int8, UInt8, Int16, UInt16, Int32, UInt32, Int64, UInt64, Float32, Float64 }

    internal static class RawVoxels
    {
        internal static int Size(VoxelType type) => type switch
        {
            VoxelType.Int8 or VoxelType.UInt8 => 1,
            VoxelType.Int16 or VoxelType.UInt16 => 2,
            VoxelType.Int32 or VoxelType.UInt32 or VoxelType.Float32 => 4,
            _ => 8
        };

        /// <summary>count samples from bytes[offset..] as floats; throws when the bytes run short.</summary>
        internal static float[] ToFloat(byte[] bytes, long offset, int count, VoxelType type, bool bigEndian)
        {
            int size = Size(type);
            if (offset < 0 || offset + (long)count * size > bytes.Length)
                throw new InvalidDataException($"Voxel data is shorter than expected ({count} samples of {size} bytes from offset {offset}, file has {bytes.Length} bytes)");
            var result = new float[count];
            for (int i = 0; i < count; i++)
            {
                var s = new ReadOnlySpan<byte>(bytes, (int)(offset + (long)i * size), size);
                result[i] = type switch
                {
                    VoxelType.Int8 => (sbyte)s[0],
                    VoxelType.UInt8 => s[0],
                    VoxelType.Int16 => bigEndian ? BinaryPrimitives.ReadInt16BigEndian(s) : BinaryPrimitives.ReadInt16LittleEndian(s),
                    VoxelType.UInt16 => bigEndian ? BinaryPrimitives.ReadUInt16BigEndian(s) : BinaryPrimitives.ReadUInt16LittleEndian(s),
                    VoxelType.Int32 => bigEndian ? BinaryPrimitives.ReadInt32BigEndian(s) : BinaryPrimitives.ReadInt32LittleEndian(s),
                    VoxelType.UInt32 => bigEndian ? BinaryPrimitives.ReadUInt32BigEndian(s) : BinaryPrimitives.ReadUInt32LittleEndian(s),
                    VoxelType.Int64 => bigEndian ? BinaryPrimitives.ReadInt64BigEndian(s) : BinaryPrimitives.ReadInt64LittleEndian(s),
                    VoxelType.UInt64 => bigEndian ? BinaryPrimitives.ReadUInt64BigEndian(s) : BinaryPrimitives.ReadUInt64LittleEndian(s),
                    VoxelType.Float32 => bigEndian ? BinaryPrimitives.ReadSingleBigEndian(s) : BinaryPrimitives.ReadSingleLittleEndian(s),
                    _ => (float)(bigEndian ? BinaryPrimitives.ReadDoubleBigEndian(s) : BinaryPrimitives.ReadDoubleLittleEndian(s))
                };
            }
            return result;
        }
    }
}
