using UnityEngine.UIElements;

namespace Dravinor.UIComponent
{
    /// <summary>
    /// The panel of a splitscreen pane that holds its picture and takes its mouse input; it
    /// carries the aspect-ratio-panel USS class.
    /// </summary>
    [UxmlElement]
    public partial class AspectRatioPanel : VisualElement
    {
        private const string USS_CLASS_NAME = "aspect-ratio-panel";

        public AspectRatioPanel()
        {
            AddToClassList(USS_CLASS_NAME);
        }
    }
}
