// Stand-in for UnityEngine.UIElements.Image (Unity UI Toolkit): an element showing a texture or sprite (nothing is drawn).
namespace UnityEngine.UIElements
{
    public class Image : VisualElement
    {
        public static readonly string ussClassName = "unity-image";

        public Image()
        {
            AddToClassList(ussClassName);
        }

        public Texture image { get; set; }
        public Sprite sprite { get; set; }
        public Rect sourceRect { get; set; }
        public Rect uv { get; set; } = new Rect(0, 0, 1, 1);
        public ScaleMode scaleMode { get; set; } = ScaleMode.ScaleAndCrop;
        public Color tintColor { get; set; } = new Color(1, 1, 1, 1);
    }
}
