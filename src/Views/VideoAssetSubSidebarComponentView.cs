/*
 * A view whose Init, RegisterCallbacks and Display are all empty. It gets its root element only
 * through the base View constructors and adds no behaviour of its own.
 */
using UnityEngine.UIElements;

namespace Dravinor.Views
{
    public class VideoAssetSubSidebarComponentView : View
    {
        public VideoAssetSubSidebarComponentView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null) : base(uiDocument, rootVisualElementId, viewId) { }
        public VideoAssetSubSidebarComponentView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId) { }
        public VideoAssetSubSidebarComponentView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset, viewId) { }
        protected override void Init()
        {
        }

        protected override void RegisterCallbacks()
        {
        }

        public override void Display(in object obj)
        {
        }
    }
}
