// Stand-in for UnityVolumeRendering VolumeDataset: voxel values (x fastest, then y, then z), size, physical scale and rotation, with the normalised data texture (and the gradient texture the renderer uses for lighting and 2D transfer functions).
using System;
using UnityEngine;

namespace UnityVolumeRendering
{
    /// <summary>
    /// Computes the value range lazily with NaN values skipped, and builds the normalised data
    /// texture and the gradient texture only when first asked for; each cache is rebuilt only when
    /// the data field points to a different array, so editing values inside the same array keeps
    /// the old range and textures, and a dataset whose values are all equal or all NaN normalises
    /// every voxel to 0.
    /// </summary>
    public class VolumeDataset : ScriptableObject
    {
        public string filePath;
        public string datasetName;
        public float[] data;
        public int dimX, dimY, dimZ;
        public Vector3 scale = Vector3.one;
        public Quaternion rotation = Quaternion.identity;

        float[] rangeOf;            // the data array minValue/maxValue were computed for
        float minValue, maxValue;
        Texture3D dataTexture, gradientTexture;
        float[] dataTextureOf, gradientTextureOf;

        public float GetMinDataValue() { ComputeRange(); return minValue; }
        public float GetMaxDataValue() { ComputeRange(); return maxValue; }

        /// <summary>The data normalised to 0..1 over its value range, as a single-channel (RHalf) 3D texture; cached per data array.</summary>
        public Texture3D GetDataTexture()
        {
            if (dataTexture != null && dataTextureOf == data) return dataTexture;
            if (data == null || dimX <= 0 || dimY <= 0 || dimZ <= 0) return null;
            var tex = new Texture3D(dimX, dimY, dimZ, TextureFormat.RHalf, false) { name = datasetName, wrapMode = TextureWrapMode.Clamp };
            var texels = tex.GetPixelData<Half>(0);
            int n = Math.Min(texels.Length, data.Length);
            for (int i = 0; i < n; i++) texels[i] = (Half)Normalise(data[i]);
            tex.Apply();
            dataTextureOf = data;
            return dataTexture = tex;
        }

        /// <summary>Central-difference gradients of the normalised data (rgb) with their magnitude relative to the largest (a).</summary>
        internal Texture3D GetGradientTexture()
        {
            if (gradientTexture != null && gradientTextureOf == data) return gradientTexture;
            if (data == null || dimX <= 0 || dimY <= 0 || dimZ <= 0) return null;
            var tex = new Texture3D(dimX, dimY, dimZ, TextureFormat.RGBAHalf, false) { name = datasetName + "_gradient", wrapMode = TextureWrapMode.Clamp };
            var texels = tex.GetPixelData<Half>(0);
            float maxMagnitude = 0f;
            for (int z = 0; z < dimZ; z++)
                for (int y = 0; y < dimY; y++)
                    for (int x = 0; x < dimX; x++)
                    {
                        var g = new Vector3(
                            Value(x + 1, y, z) - Value(x - 1, y, z),
                            Value(x, y + 1, z) - Value(x, y - 1, z),
                            Value(x, y, z + 1) - Value(x, y, z - 1)) * 0.5f;
                        int o = 4 * (x + dimX * (y + dimY * z));
                        texels[o] = (Half)g.x; texels[o + 1] = (Half)g.y; texels[o + 2] = (Half)g.z; texels[o + 3] = (Half)g.magnitude;
                        maxMagnitude = Math.Max(maxMagnitude, g.magnitude);
                    }
            if (maxMagnitude > 0f)
                for (int o = 3; o < texels.Length; o += 4) texels[o] = (Half)((float)texels[o] / maxMagnitude);
            tex.Apply();
            gradientTextureOf = data;
            return gradientTexture = tex;
        }

        /// <summary>Normalised value at texture coordinates uvw (0..1 per axis), trilinearly interpolated.</summary>
        internal float SampleNormalised(Vector3 uvw)
        {
            float fx = Mathf.Clamp01(uvw.x) * (dimX - 1), fy = Mathf.Clamp01(uvw.y) * (dimY - 1), fz = Mathf.Clamp01(uvw.z) * (dimZ - 1);
            int x = (int)fx, y = (int)fy, z = (int)fz;
            float tx = fx - x, ty = fy - y, tz = fz - z;
            float c00 = Mathf.Lerp(Value(x, y, z), Value(x + 1, y, z), tx), c10 = Mathf.Lerp(Value(x, y + 1, z), Value(x + 1, y + 1, z), tx);
            float c01 = Mathf.Lerp(Value(x, y, z + 1), Value(x + 1, y, z + 1), tx), c11 = Mathf.Lerp(Value(x, y + 1, z + 1), Value(x + 1, y + 1, z + 1), tx);
            return Mathf.Lerp(Mathf.Lerp(c00, c10, ty), Mathf.Lerp(c01, c11, ty), tz);
        }

        // Normalised value at a voxel, clamped to the edges.
        float Value(int x, int y, int z)
        {
            x = Math.Clamp(x, 0, dimX - 1); y = Math.Clamp(y, 0, dimY - 1); z = Math.Clamp(z, 0, dimZ - 1);
            int i = x + dimX * (y + dimY * z);
            return i < data.Length ? Normalise(data[i]) : 0f;
        }

        float Normalise(float v)
        {
            ComputeRange();
            return maxValue > minValue ? (v - minValue) / (maxValue - minValue) : 0f;
        }

        void ComputeRange()
        {
            if (rangeOf == data && data != null) return;
            minValue = float.MaxValue; maxValue = float.MinValue;
            if (data != null)
                foreach (float v in data)
                {
                    if (float.IsNaN(v)) continue;
                    if (v < minValue) minValue = v;
                    if (v > maxValue) maxValue = v;
                }
            if (minValue > maxValue) minValue = maxValue = 0f;
            rangeOf = data;
        }
    }
}
