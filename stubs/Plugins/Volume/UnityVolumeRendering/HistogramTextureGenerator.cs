// Stand-in for UnityVolumeRendering HistogramTextureGenerator: a 256x1 texture of the dataset's value histogram (bins across its value range), each bin's height log-scaled and normalised to the fullest bin. The "GPU" variant computes the same on the CPU.
using System;
using UnityEngine;

namespace UnityVolumeRendering
{
    public static class HistogramTextureGenerator
    {
        const int Bins = 256;

        public static Texture2D GenerateHistogramTexture(VolumeDataset dataset)
        {
            var counts = new int[Bins];
            if (dataset?.data != null)
            {
                float min = dataset.GetMinDataValue(), max = dataset.GetMaxDataValue();
                float range = max > min ? max - min : 1f;
                foreach (float v in dataset.data)
                    if (!float.IsNaN(v)) counts[Math.Clamp((int)((v - min) / range * (Bins - 1)), 0, Bins - 1)]++;
            }
            int maxCount = 0;
            foreach (int c in counts) maxCount = Math.Max(maxCount, c);
            var tex = new Texture2D(Bins, 1, TextureFormat.RFloat, false) { name = "Histogram", wrapMode = TextureWrapMode.Clamp };
            var cols = new Color[Bins];
            for (int i = 0; i < Bins; i++)
            {
                float h = maxCount > 0 ? Mathf.Log(1 + counts[i]) / Mathf.Log(1 + maxCount) : 0f;
                cols[i] = new Color(h, 0f, 0f, 1f);
            }
            tex.SetPixels(cols);
            tex.Apply();
            return tex;
        }

        public static Texture2D GenerateHistogramTextureOnGPU(VolumeDataset dataset) => GenerateHistogramTexture(dataset);
    }
}
