// Stand-in for UnityEngine.UIElements.PanelSettings, PanelScaleMode and PanelScreenMatchMode (Unity UI Toolkit): settings of a runtime panel; values are stored only.
namespace UnityEngine.UIElements
{
    public enum PanelScaleMode { ConstantPixelSize = 0, ConstantPhysicalSize = 1, ScaleWithScreenSize = 2 }

    public enum PanelScreenMatchMode { MatchWidthOrHeight = 0, Shrink = 1, Expand = 2 }

    public class PanelSettings : ScriptableObject
    {
        public ThemeStyleSheet themeStyleSheet { get; set; }
        public RenderTexture targetTexture { get; set; }
        public PanelScaleMode scaleMode { get; set; } = PanelScaleMode.ConstantPixelSize;
        public float scale { get; set; } = 1f;
        public float referenceDpi { get; set; } = 96f;
        public float fallbackDpi { get; set; } = 96f;
        public Vector2Int referenceResolution { get; set; } = new Vector2Int(1200, 800);
        public PanelScreenMatchMode screenMatchMode { get; set; }
        public float match { get; set; }
        /// <summary>
        /// Panels here are not ordered by this value, unlike Unity, where it sets the draw and
        /// event order between panels.
        /// </summary>
        public float sortingOrder { get; set; }
        public int targetDisplay { get; set; }
        public bool clearDepthStencil { get; set; } = true;
        public bool clearColor { get; set; }
        public Color colorClearValue { get; set; } = new Color(0, 0, 0, 0);
    }
}
