// Stand-in for UnityVolumeRendering's DICOM importer: groups DICOM files (read with the Dicom stand-in) by SeriesInstanceUID, orders slices along the slice normal by ImagePositionPatient (then InstanceNumber), and builds a dataset of the uncompressed pixels with RescaleSlope/Intercept applied and PixelSpacing and slice spacing in its scale (metres).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dicom;
using UnityEngine;

namespace UnityVolumeRendering
{
    internal sealed class DICOMImporter : IImageSequenceImporter
    {
        public IEnumerable<IImageSequenceSeries> LoadSeries(IEnumerable<string> files)
        {
            var series = new List<DICOMSeries>();
            foreach (string path in files)
            {
                DicomFile file;
                try { file = DicomFile.Open(path); }
                catch (Exception) { continue; }   // not DICOM
                if (!file.Dataset.Contains(DicomTag.PixelData)) continue;
                string uid = file.Dataset.GetValueOrDefault<string>(DicomTag.SeriesInstanceUID, "");
                var s = series.FirstOrDefault(x => x.seriesUID == uid);
                if (s == null) series.Add(s = new DICOMSeries { seriesUID = uid });
                s.slices.Add((path, file));
            }
            foreach (var s in series) SortSlices(s.slices);
            return series;
        }

        public VolumeDataset ImportSeries(IImageSequenceSeries series)
        {
            try { return Import((DICOMSeries)series); }
            catch (Exception e) { Debug.LogError($"DICOM import failed: {e.Message}"); return null; }
        }

        static void SortSlices(List<(string path, DicomFile file)> slices)
        {
            Vector3 normal = Normal(slices[0].file.Dataset);
            double? Position(DicomDataset ds)
            {
                var p = ds.GetValueOrDefault<double[]>(DicomTag.ImagePositionPatient, (double[])null);
                return p != null && p.Length == 3 ? p[0] * normal.x + p[1] * normal.y + p[2] * normal.z : null;
            }
            bool allPositioned = slices.All(s => Position(s.file.Dataset) != null);
            var ordered = slices
                .OrderBy(s => allPositioned ? Position(s.file.Dataset).Value : 0.0)
                .ThenBy(s => s.file.Dataset.GetValueOrDefault<int>(DicomTag.InstanceNumber, 0))
                .ToList();
            slices.Clear();
            slices.AddRange(ordered);
        }

        // The slice normal: row direction x column direction from ImageOrientationPatient, or +z.
        static Vector3 Normal(DicomDataset ds)
        {
            var o = ds.GetValueOrDefault<double[]>(DicomTag.ImageOrientationPatient, (double[])null);
            if (o == null || o.Length != 6) return Vector3.forward;
            var n = Vector3.Cross(new Vector3((float)o[0], (float)o[1], (float)o[2]), new Vector3((float)o[3], (float)o[4], (float)o[5]));
            return n.sqrMagnitude > 0f ? n.normalized : Vector3.forward;
        }

        static VolumeDataset Import(DICOMSeries series)
        {
            if (series == null || series.slices.Count == 0) throw new InvalidDataException("The series has no images");
            var first = series.slices[0].file.Dataset;
            int columns = first.GetValueOrDefault<int>(DicomTag.Columns, 0), rows = first.GetValueOrDefault<int>(DicomTag.Rows, 0);
            if (columns <= 0 || rows <= 0) throw new InvalidDataException("The images have no Rows/Columns");
            var frameCounts = series.slices.Select(s => Math.Max(1, s.file.Dataset.GetValueOrDefault<int>(DicomTag.NumberOfFrames, 1))).ToList();
            int depth = frameCounts.Sum(), plane = columns * rows;
            var data = new float[checked(plane * depth)];

            int z = 0;
            for (int i = 0; i < series.slices.Count; i++)
            {
                var ds = series.slices[i].file.Dataset;
                if (ds.GetValueOrDefault<int>(DicomTag.Columns, 0) != columns || ds.GetValueOrDefault<int>(DicomTag.Rows, 0) != rows)
                    throw new InvalidDataException($"{series.slices[i].path} is {ds.GetValueOrDefault<int>(DicomTag.Columns, 0)}x{ds.GetValueOrDefault<int>(DicomTag.Rows, 0)}, the series is {columns}x{rows}");
                ReadFrames(ds, series.slices[i].path, columns, rows, frameCounts[i], data, z * plane);
                z += frameCounts[i];
            }

            var spacing = first.GetValueOrDefault<double[]>(DicomTag.PixelSpacing, (double[])null);
            float spacingX = spacing != null && spacing.Length == 2 && spacing[1] > 0 ? (float)spacing[1] : 1f;
            float spacingY = spacing != null && spacing.Length == 2 && spacing[0] > 0 ? (float)spacing[0] : 1f;
            float spacingZ = SliceSpacing(series, frameCounts.Sum() == series.slices.Count);

            var dataset = ScriptableObject.CreateInstance<VolumeDataset>();
            string description = first.GetValueOrDefault<string>(DicomTag.SeriesDescription, "");
            dataset.datasetName = description.Length > 0 ? description : Path.GetFileNameWithoutExtension(series.slices[0].path);
            dataset.filePath = series.slices[0].path;
            dataset.data = data;
            dataset.dimX = columns; dataset.dimY = rows; dataset.dimZ = depth;
            dataset.scale = new Vector3(columns * spacingX, rows * spacingY, depth * spacingZ) / 1000f;
            return dataset;
        }

        // Mean distance between slice positions along the normal; else SliceThickness; else 1 mm.
        static float SliceSpacing(DICOMSeries series, bool oneFramePerFile)
        {
            var first = series.slices[0].file.Dataset;
            if (oneFramePerFile && series.slices.Count > 1)
            {
                var a = first.GetValueOrDefault<double[]>(DicomTag.ImagePositionPatient, (double[])null);
                var b = series.slices[^1].file.Dataset.GetValueOrDefault<double[]>(DicomTag.ImagePositionPatient, (double[])null);
                if (a != null && b != null && a.Length == 3 && b.Length == 3)
                {
                    Vector3 n = Normal(first);
                    double d = Math.Abs((b[0] - a[0]) * n.x + (b[1] - a[1]) * n.y + (b[2] - a[2]) * n.z) / (series.slices.Count - 1);
                    if (d > 1e-6) return (float)d;
                }
            }
            double thickness = first.GetValueOrDefault<double>(DicomTag.SliceThickness, 0.0);
            return thickness > 0 ? (float)thickness : 1f;
        }

        static void ReadFrames(DicomDataset ds, string path, int columns, int rows, int frames, float[] data, int offset)
        {
            if (!ds.TryGetItem(DicomTag.PixelData, out var pixelItem) || pixelItem.Value == null)
                throw new NotSupportedException($"{path}: pixel data is compressed or missing (only uncompressed transfer syntaxes are supported)");
            byte[] pixels = pixelItem.Value;
            int bitsAllocated = ds.GetValueOrDefault<int>(DicomTag.BitsAllocated, 16);
            int bitsStored = ds.GetValueOrDefault<int>(DicomTag.BitsStored, bitsAllocated);
            bool signed = ds.GetValueOrDefault<int>(DicomTag.PixelRepresentation, 0) == 1;
            int samples = Math.Max(1, ds.GetValueOrDefault<int>(DicomTag.SamplesPerPixel, 1));
            bool planar = ds.GetValueOrDefault<int>(DicomTag.PlanarConfiguration, 0) == 1;
            double slope = ds.GetValueOrDefault<double>(DicomTag.RescaleSlope, 1.0), intercept = ds.GetValueOrDefault<double>(DicomTag.RescaleIntercept, 0.0);
            if (slope == 0) slope = 1;
            if (bitsAllocated is not (8 or 16 or 32)) throw new NotSupportedException($"{path}: {bitsAllocated} bits allocated is not supported");
            int bytesPerSample = bitsAllocated / 8, plane = columns * rows;
            long needed = (long)plane * frames * samples * bytesPerSample;
            if (pixels.Length < needed) throw new InvalidDataException($"{path}: pixel data holds {pixels.Length} bytes, {needed} expected");

            double Sample(long index)
            {
                long o = index * bytesPerSample;
                ulong raw = bytesPerSample switch { 1 => pixels[o], 2 => BitConverter.ToUInt16(pixels, (int)o), _ => BitConverter.ToUInt32(pixels, (int)o) };
                if (bitsStored < bitsAllocated) raw &= (1UL << bitsStored) - 1;
                if (signed && bitsStored < 64 && (raw & (1UL << (bitsStored - 1))) != 0) return (long)raw - (1L << bitsStored);
                return raw;
            }

            for (int f = 0; f < frames; f++)
                for (int p = 0; p < plane; p++)
                {
                    double v = 0;   // colour images: mean of the samples
                    for (int s = 0; s < samples; s++)
                        v += Sample((long)f * plane * samples + (planar ? (long)s * plane + p : (long)p * samples + s));
                    data[offset + f * plane + p] = (float)(v / samples * slope + intercept);
                }
        }
    }
}
