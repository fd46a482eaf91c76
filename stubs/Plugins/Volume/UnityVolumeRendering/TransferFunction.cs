// Stand-in for UnityVolumeRendering TransferFunction: colour and alpha control points over the normalised data range, baked into a 512x2 RGBA texture by linear interpolation between the points (sorted by value; the lists themselves keep their order).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityVolumeRendering
{
    public class TransferFunction : ScriptableObject
    {
        const int TextureWidth = 512, TextureHeight = 2;

        public List<TFColourControlPoint> colourControlPoints = new List<TFColourControlPoint>();
        public List<TFAlphaControlPoint> alphaControlPoints = new List<TFAlphaControlPoint>();

        Texture2D texture;

        public Texture2D GetTexture()
        {
            if (texture == null) GenerateTexture();
            return texture;
        }

        /// <summary>Rewrites the texture from the current points (the same texture object, so materials holding it see the change).</summary>
        public void GenerateTexture()
        {
            if (texture == null)
                texture = new Texture2D(TextureWidth, TextureHeight, TextureFormat.RGBAFloat, false) { name = "TransferFunction", wrapMode = TextureWrapMode.Clamp };
            var cols = new Color[TextureWidth * TextureHeight];
            for (int x = 0; x < TextureWidth; x++)
            {
                Color c = Evaluate(x / (float)(TextureWidth - 1));
                for (int y = 0; y < TextureHeight; y++) cols[x + y * TextureWidth] = c;
            }
            texture.SetPixels(cols);
            texture.Apply();
        }

        /// <summary>Colour (rgb) and opacity (a) at a normalised data value.</summary>
        internal Color Evaluate(float value)
        {
            Color c = Color.white;
            var colours = colourControlPoints.OrderBy(p => p.dataValue).ToList();
            if (colours.Count > 0)
            {
                int i = colours.FindIndex(p => p.dataValue >= value);
                if (i < 0) c = colours[^1].colourValue;
                else if (i == 0) c = colours[0].colourValue;
                else
                {
                    var a = colours[i - 1]; var b = colours[i];
                    c = Color.Lerp(a.colourValue, b.colourValue, b.dataValue > a.dataValue ? (value - a.dataValue) / (b.dataValue - a.dataValue) : 1f);
                }
            }
            c.a = EvaluateAlpha(value);
            return c;
        }

        internal float EvaluateAlpha(float value)
        {
            var alphas = alphaControlPoints.OrderBy(p => p.dataValue).ToList();
            if (alphas.Count == 0) return 1f;
            int i = alphas.FindIndex(p => p.dataValue >= value);
            if (i < 0) return alphas[^1].alphaValue;
            if (i == 0) return alphas[0].alphaValue;
            var a = alphas[i - 1]; var b = alphas[i];
            return Mathf.Lerp(a.alphaValue, b.alphaValue, b.dataValue > a.dataValue ? (value - a.dataValue) / (b.dataValue - a.dataValue) : 1f);
        }
    }
}
