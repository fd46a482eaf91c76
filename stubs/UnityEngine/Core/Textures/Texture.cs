// Stand-in for UnityEngine.Texture (Unity engine): base of textures; sampling state plus texel readback for Blit/CopyTexture.
namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public virtual FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public virtual TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public virtual int anisoLevel { get; set; } = 1;
        public virtual int mipmapCount => 1;

        // Texel at (x, y), y = 0 at the bottom; blank for textures that keep no pixels.
        internal virtual Color ReadTexel(int x, int y) => Color.clear;
        internal virtual void WriteTexel(int x, int y, Color c) { }
    }
}
