/*
 * A view with no behaviour of its own. Its three constructors pass a UI document with an optional
 * root element id, a root element, or a visual tree asset straight to View. Init,
 * RegisterCallbacks and Display are empty, so what it shows comes only from the markup.
 */
using UnityEngine.UIElements;

namespace Dravinor.Views
{
    public class SurfaceAssetSubSidebarComponentView : View
    {
        public SurfaceAssetSubSidebarComponentView(UIDocument uiDocument, string rootVisualElementId = null,
            string viewId = null) : base(uiDocument, rootVisualElementId, viewId)
        {
        }

        public SurfaceAssetSubSidebarComponentView(VisualElement rootVisualElement, string viewId = null) : base(
            rootVisualElement, viewId)
        {
        }

        public SurfaceAssetSubSidebarComponentView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(
            visualTreeAsset, viewId)
        {
        }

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
