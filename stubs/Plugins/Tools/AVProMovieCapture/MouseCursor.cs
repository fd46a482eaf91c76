// Stand-in for RenderHeads AVProMovieCapture MouseCursor: the cursor image drawn into a screen capture (kept, not drawn).
using UnityEngine;

namespace RenderHeads.Media.AVProMovieCapture
{
    public class MouseCursor : MonoBehaviour
    {
        public Texture2D Texture { get; private set; }
        public int SizeScale { get; private set; } = 1;
        public Vector2 HotSpotOffset { get; private set; }

        /// <summary>Keeps the scale within 1..16 and returns the value kept.</summary>
        public int SetSizeScale(int scale) => SizeScale = Mathf.Clamp(scale, 1, 16);
        public void SetHotSpotOffset(Vector2 offset) => HotSpotOffset = offset;
        public void SetTexture(Texture2D texture) => Texture = texture;
    }
}
