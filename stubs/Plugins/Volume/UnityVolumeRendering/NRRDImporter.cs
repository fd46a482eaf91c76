// Stand-in for UnityVolumeRendering's NRRD importer: reads the NRRD text header (type, dimension, sizes, spacings or space directions, kinds, encoding raw/gzip/ascii, endian, line/byte skip, space units) and the data inline or from detached data files (single, LIST or printf-style pattern) into a dataset of the first three spatial axes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace UnityVolumeRendering
{
    internal sealed class NRRDImporter : IImageFileImporter
    {
        static readonly Dictionary<string, VoxelType> s_Types = new Dictionary<string, VoxelType>();

        static NRRDImporter()
        {
            void Map(VoxelType t, params string[] names) { foreach (var n in names) s_Types[n] = t; }
            Map(VoxelType.Int8, "signed char", "int8", "int8_t");
            Map(VoxelType.UInt8, "uchar", "unsigned char", "uint8", "uint8_t");
            Map(VoxelType.Int16, "short", "short int", "signed short", "signed short int", "int16", "int16_t");
            Map(VoxelType.UInt16, "ushort", "unsigned short", "unsigned short int", "uint16", "uint16_t");
            Map(VoxelType.Int32, "int", "signed int", "int32", "int32_t");
            Map(VoxelType.UInt32, "uint", "unsigned int", "uint32", "uint32_t");
            Map(VoxelType.Int64, "longlong", "long long", "long long int", "signed long long", "signed long long int", "int64", "int64_t");
            Map(VoxelType.UInt64, "ulonglong", "unsigned long long", "unsigned long long int", "uint64", "uint64_t");
            Map(VoxelType.Float32, "float");
            Map(VoxelType.Float64, "double");
        }

        /// <summary>The dataset, or null (with the reason logged) when the file cannot be read.</summary>
        public VolumeDataset Import(string filePath)
        {
            try { return Read(filePath); }
            catch (Exception e) { Debug.LogError($"NRRD import failed: {e.Message}"); return null; }
        }

        static VolumeDataset Read(string filePath)
        {
            byte[] file = File.ReadAllBytes(filePath);
            var fields = new Dictionary<string, string>();
            var listedFiles = new List<string>();
            int pos = 0, lineNo = 0;
            bool inList = false;
            while (pos < file.Length)
            {
                int end = Array.IndexOf(file, (byte)'\n', pos);
                if (end < 0) end = file.Length;
                string line = Encoding.UTF8.GetString(file, pos, end - pos).TrimEnd('\r');
                pos = end + 1;
                if (lineNo++ == 0)
                {
                    if (!line.StartsWith("NRRD")) throw new InvalidDataException($"Not a NRRD file (no NRRD magic): {filePath}");
                    continue;
                }
                if (line.Length == 0) break;                    // end of header; inline data follows
                if (inList) { listedFiles.Add(line.Trim()); continue; }
                if (line.StartsWith("#") || line.Contains(":=")) continue;   // comments and key/value pairs
                int colon = line.IndexOf(": ", StringComparison.Ordinal);
                if (colon < 0) continue;
                string key = line[..colon].Trim().ToLowerInvariant(), value = line[(colon + 2)..].Trim();
                fields[key.Replace(" ", "")] = value;
                if (key.Replace(" ", "") == "datafile" && value.StartsWith("LIST")) inList = true;
            }
            string Field(string name) => fields.TryGetValue(name, out var v) ? v : null;

            if (!s_Types.TryGetValue((Field("type") ?? "").ToLowerInvariant(), out var type)) throw new NotSupportedException($"NRRD type '{Field("type")}' is not supported");
            int dimension = int.Parse(Field("dimension") ?? throw new InvalidDataException("NRRD header has no dimension"), CultureInfo.InvariantCulture);
            int[] sizes = Tokens(Field("sizes")).Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            if (sizes.Length != dimension) throw new InvalidDataException("NRRD sizes do not match the dimension");
            bool bigEndian = (Field("endian") ?? "little").Equals("big", StringComparison.OrdinalIgnoreCase);
            string encoding = (Field("encoding") ?? "raw").ToLowerInvariant();
            int lineSkip = int.Parse(Field("lineskip") ?? "0", CultureInfo.InvariantCulture);
            long byteSkip = long.Parse(Field("byteskip") ?? "0", CultureInfo.InvariantCulture);

            // Axes: spatial ones carry a space direction (or a spatial kind); others (vector, list...) are read at index 0.
            var directions = Field("spacedirections") is string sd ? Regex.Matches(sd, @"none|\(([^)]*)\)").Select(m => m.Value == "none" ? null : m.Groups[1].Value.Split(',').Select(ParseFloat).ToArray()).ToArray() : null;
            var kinds = Field("kinds") is string k ? Tokens(k) : null;
            var spacings = Field("spacings") is string sp ? Tokens(sp).Select(ParseFloat).ToArray() : null;
            var spatial = Enumerable.Range(0, dimension).Where(a =>
                directions != null && directions.Length == dimension ? directions[a] != null :
                kinds != null && kinds.Length == dimension ? kinds[a].ToLowerInvariant() is "domain" or "space" or "time" or "???" or "none" : true).Take(3).ToArray();
            float Spacing(int axis)
            {
                if (directions != null && axis < directions.Length && directions[axis] != null)
                {
                    float n = Mathf.Sqrt(directions[axis].Sum(c => c * c));
                    if (n > 0f && float.IsFinite(n)) return n;
                }
                if (spacings != null && axis < spacings.Length && spacings[axis] > 0f && float.IsFinite(spacings[axis])) return spacings[axis];
                return 1f;
            }
            float unitToMm = (Field("spaceunits") is string su ? Tokens(su).FirstOrDefault() : "mm") switch { "m" => 1000f, "cm" => 10f, "um" or "µm" or "micron" => 0.001f, _ => 1f };

            long total = sizes.Aggregate(1L, (a, b) => a * b);
            var sources = DataSources(filePath, Field("datafile"), listedFiles);
            float[] all = sources == null
                ? Decode(file, pos, lineSkip, byteSkip, encoding, type, bigEndian, total)
                : sources.SelectMany(src => Decode(File.ReadAllBytes(src), 0, lineSkip, byteSkip, encoding, type, bigEndian, total / sources.Count)).ToArray();
            if (all.Length < total) throw new InvalidDataException($"NRRD data holds {all.Length} samples, {total} expected");

            var stride = new long[dimension];
            for (int a = 0; a < dimension; a++) stride[a] = a == 0 ? 1 : stride[a - 1] * sizes[a - 1];
            int Size(int i) => i < spatial.Length ? sizes[spatial[i]] : 1;
            long Stride(int i) => i < spatial.Length ? stride[spatial[i]] : 0;
            int dimX = Size(0), dimY = Size(1), dimZ = Size(2);
            float[] data;
            if (spatial.SequenceEqual(Enumerable.Range(0, spatial.Length)) && all.Length == (long)dimX * dimY * dimZ) data = all;
            else
            {
                data = new float[checked(dimX * dimY * dimZ)];
                for (int z = 0, i = 0; z < dimZ; z++)
                    for (int y = 0; y < dimY; y++)
                        for (int x = 0; x < dimX; x++)
                            data[i++] = all[x * Stride(0) + y * Stride(1) + z * Stride(2)];
            }

            var dataset = ScriptableObject.CreateInstance<VolumeDataset>();
            dataset.datasetName = Path.GetFileNameWithoutExtension(filePath);
            dataset.filePath = filePath;
            dataset.data = data;
            dataset.dimX = dimX; dataset.dimY = dimY; dataset.dimZ = dimZ;
            dataset.scale = new Vector3(
                dimX * (spatial.Length > 0 ? Spacing(spatial[0]) : 1f),
                dimY * (spatial.Length > 1 ? Spacing(spatial[1]) : 1f),
                dimZ * (spatial.Length > 2 ? Spacing(spatial[2]) : 1f)) * unitToMm / 1000f;
            return dataset;
        }

        static string[] Tokens(string s) => (s ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(t => t.Trim('"')).ToArray();
        static float ParseFloat(string s) => float.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : float.NaN;

        // Detached data files, in order; null when the data is inline.
        static List<string> DataSources(string headerPath, string dataFile, List<string> listed)
        {
            if (dataFile == null) return null;
            string dir = Path.GetDirectoryName(Path.GetFullPath(headerPath));
            string Resolve(string f) => Path.IsPathRooted(f) ? f : Path.Combine(dir, f);
            if (dataFile.StartsWith("LIST")) return listed.Where(f => f.Length > 0).Select(Resolve).ToList();
            var parts = Tokens(dataFile);
            if (parts.Length >= 4 && parts[0].Contains('%'))
            {
                int min = int.Parse(parts[1]), max = int.Parse(parts[2]), step = int.Parse(parts[3]);
                if (step == 0) throw new InvalidDataException("NRRD data file step is 0");
                var files = new List<string>();
                for (int i = min; step > 0 ? i <= max : i >= max; i += step) files.Add(Resolve(FormatPrintf(parts[0], i)));
                return files;
            }
            return new List<string> { Resolve(dataFile) };
        }

        // %d / %0Nd / %Nd in a file name pattern.
        static string FormatPrintf(string pattern, int value) =>
            Regex.Replace(pattern, @"%(0?)(\d*)d", m => m.Groups[2].Value.Length == 0 ? value.ToString(CultureInfo.InvariantCulture)
                : value.ToString(CultureInfo.InvariantCulture).PadLeft(int.Parse(m.Groups[2].Value), m.Groups[1].Value == "0" ? '0' : ' '));

        static float[] Decode(byte[] bytes, int start, int lineSkip, long byteSkip, string encoding, VoxelType type, bool bigEndian, long count)
        {
            for (int l = 0; l < lineSkip; l++)
            {
                int nl = Array.IndexOf(bytes, (byte)'\n', start);
                start = nl < 0 ? bytes.Length : nl + 1;
            }
            int size = RawVoxels.Size(type);
            switch (encoding)
            {
                case "raw":
                    long offset = byteSkip == -1 ? bytes.Length - count * size : start + byteSkip;
                    return RawVoxels.ToFloat(bytes, offset, checked((int)count), type, bigEndian);
                case "gzip": case "gz":
                    using (var output = new MemoryStream())
                    {
                        using (var gz = new GZipStream(new MemoryStream(bytes, start, bytes.Length - start), CompressionMode.Decompress)) gz.CopyTo(output);
                        byte[] raw = output.ToArray();
                        return RawVoxels.ToFloat(raw, byteSkip == -1 ? raw.Length - count * size : byteSkip, checked((int)count), type, bigEndian);
                    }
                case "ascii": case "text": case "txt":
                    return Encoding.ASCII.GetString(bytes, start, bytes.Length - start)
                        .Split(new[] { ' ', '\t', '\r', '\n', ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Take(checked((int)count)).Select(ParseFloat).ToArray();
                // The hex and bzip2 encodings, which the NRRD format defines, are rejected here
                // with NotSupportedException.
                default:
                    throw new NotSupportedException($"NRRD encoding '{encoding}' is not supported");
            }
        }
    }
}
