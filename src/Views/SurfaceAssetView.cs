/*
 * A view that adds no behaviour beyond its constructors, which forward to View. Init makes its
 * root element ignore pointer picking.
 */
using UnityEngine.UIElements;

namespace Dravinor.Views
{
    public class SurfaceAssetView : View
    {
        public SurfaceAssetView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null) : base(
            uiDocument, rootVisualElementId, viewId)
        {
        }

        public SurfaceAssetView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId)
        {
        }

        public SurfaceAssetView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset, viewId)
        {
        }
        protected override void Init()
        {
            // With PickingMode.Ignore, the root is never the target of pointer events, while its
            // children can still be picked.
            RootVisualElement.pickingMode = PickingMode.Ignore;
        }

        protected override void RegisterCallbacks()
        {
        }

        public override void Display(in object obj)
        {
        }
    }
}
