// Stand-in for UnityVolumeRendering TransferFunction2D: coloured boxes over (data value, gradient magnitude), both normalised, baked into a 512x512 RGBA texture; opacity falls from the box's alpha at its centre to its minAlpha at its edges.
using System.Collections.Generic;
using UnityEngine;

namespace UnityVolumeRendering
{
    public class TransferFunction2D : ScriptableObject
    {
        const int TextureSize = 512;

        public struct TF2DBox
        {
            public Color colour;
            public Rect rect;
            public float minAlpha;
            public float alpha;
        }

        public List<TF2DBox> boxes = new List<TF2DBox>();

        Texture2D texture;

        public void AddBox(float x, float y, float width, float height, Color colour, float alpha)
        {
            boxes.Add(new TF2DBox { colour = colour, rect = new Rect(x, y, width, height), minAlpha = 0f, alpha = alpha });
            GenerateTexture();
        }

        internal Texture2D GetTexture()
        {
            if (texture == null) GenerateTexture();
            return texture;
        }

        internal void GenerateTexture()
        {
            if (texture == null)
                texture = new Texture2D(TextureSize, TextureSize, TextureFormat.RGBAFloat, false) { name = "TransferFunction2D", wrapMode = TextureWrapMode.Clamp };
            var cols = new Color[TextureSize * TextureSize];
            for (int py = 0; py < TextureSize; py++)
                for (int px = 0; px < TextureSize; px++)
                {
                    float value = px / (float)(TextureSize - 1), gradient = py / (float)(TextureSize - 1);
                    Color best = Color.clear;
                    foreach (var box in boxes)
                    {
                        Rect r = box.rect;
                        if (r.width <= 0f || r.height <= 0f || !r.Contains(new Vector2(value, gradient))) continue;
                        float edge = Mathf.Max(Mathf.Abs(value - r.center.x) / (r.width * 0.5f), Mathf.Abs(gradient - r.center.y) / (r.height * 0.5f));
                        float a = Mathf.Lerp(box.alpha, box.minAlpha, Mathf.Clamp01(edge));
                        if (a > best.a) best = new Color(box.colour.r, box.colour.g, box.colour.b, a);
                    }
                    cols[px + py * TextureSize] = best;
                }
            texture.SetPixels(cols);
            texture.Apply();
        }
    }
}
