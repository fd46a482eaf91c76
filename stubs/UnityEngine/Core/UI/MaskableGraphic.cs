// Stand-in for UnityEngine.UI.MaskableGraphic (Unity UGUI package): values only.
namespace UnityEngine.UI
{
    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }
}
