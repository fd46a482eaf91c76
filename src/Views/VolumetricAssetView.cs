/*
 * A View whose Init sets its root to PickingMode.Ignore and whose other overrides do nothing. The
 * three constructors forward to the base class for a UIDocument, a root element or a visual tree
 * asset.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.Views
{
    public class VolumetricAssetView : View
    {

        public VolumetricAssetView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null) : base(uiDocument, rootVisualElementId, viewId)
        {
        }

        public VolumetricAssetView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId)
        {
        }

        public VolumetricAssetView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset, viewId)
        {

        }

        protected override void Init()
        {
            // With Ignore, the root itself is not a target for pointer events, so presses go to
            // its children or to whatever lies beneath it.
            RootVisualElement.pickingMode = PickingMode.Ignore;
        }

        protected override void RegisterCallbacks()
        {

        }

        /// <summary>
        /// Any object passed in is ignored.
        /// </summary>
        public override void Display(in object obj)
        {
            // do nothing
        }
    }

}
