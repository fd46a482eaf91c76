// Stand-in for UnityEngine.UI.Image (Unity UGUI package): a sprite's values; nothing is drawn.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
        public float fillAmount { get; set; } = 1f;
        public Texture mainTexture => sprite != null ? sprite.texture : null;
    }
}
