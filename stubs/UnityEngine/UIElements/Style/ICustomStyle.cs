// Stand-in for UnityEngine.UIElements.ICustomStyle (Unity UI Toolkit): custom USS properties of an element. The stand-in resolves none.
namespace UnityEngine.UIElements
{
    /// <summary>
    /// Unlike Unity's ICustomStyle, there are no TryGetValue overloads for Sprite or VectorImage
    /// custom properties here.
    /// </summary>
    public interface ICustomStyle
    {
        bool TryGetValue(CustomStyleProperty<float> property, out float value);
        bool TryGetValue(CustomStyleProperty<int> property, out int value);
        bool TryGetValue(CustomStyleProperty<bool> property, out bool value);
        bool TryGetValue(CustomStyleProperty<Color> property, out Color value);
        bool TryGetValue(CustomStyleProperty<Texture2D> property, out Texture2D value);
        bool TryGetValue(CustomStyleProperty<string> property, out string value);
    }

    internal sealed class NoCustomStyle : ICustomStyle
    {
        internal static readonly NoCustomStyle Instance = new NoCustomStyle();

        public bool TryGetValue(CustomStyleProperty<float> property, out float value) { value = 0; return false; }
        public bool TryGetValue(CustomStyleProperty<int> property, out int value) { value = 0; return false; }
        public bool TryGetValue(CustomStyleProperty<bool> property, out bool value) { value = false; return false; }
        public bool TryGetValue(CustomStyleProperty<Color> property, out Color value) { value = new Color(0, 0, 0, 0); return false; }
        public bool TryGetValue(CustomStyleProperty<Texture2D> property, out Texture2D value) { value = null; return false; }
        public bool TryGetValue(CustomStyleProperty<string> property, out string value) { value = null; return false; }
    }
}
