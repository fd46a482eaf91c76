// Stand-in for UnityEngine.Graphics (Unity engine): Blit and CopyTexture copy pixels between textures that keep them; nothing is drawn.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) => Blit(source, dest, Vector2.one, Vector2.zero);
        public static void Blit(Texture source, RenderTexture dest, Material mat) => Blit(source, dest, Vector2.one, Vector2.zero);
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) => Blit(source, dest, Vector2.one, Vector2.zero);
        public static void Blit(Texture source, Material mat) { }
        // Samples the source with the given UV scale and offset into every texel of the destination (bilinear for Texture2D sources).
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
            if (dest == null || source == null || source.width <= 0 || source.height <= 0) return;
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                {
                    float u = ((x + 0.5f) / dest.width) * scale.x + offset.x, v = ((y + 0.5f) / dest.height) * scale.y + offset.y;
                    Color c = source is Texture2D t2 ? t2.GetPixelBilinear(u, v)
                        : source.ReadTexel(Mathf.Clamp((int)(u * source.width), 0, source.width - 1), Mathf.Clamp((int)(v * source.height), 0, source.height - 1));
                    dest.WriteTexel(x, y, c);
                }
        }

        public static void CopyTexture(Texture src, Texture dst)
        {
            if (src == null || dst == null) return;
            int w = System.Math.Min(src.width, dst.width), h = System.Math.Min(src.height, dst.height);
            for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) dst.WriteTexel(x, y, src.ReadTexel(x, y));
        }

        public static void ExecuteCommandBuffer(CommandBuffer buffer) => buffer?.Execute();
    }
}
