/*
 * A View whose three constructors only forward to the base class, for a UIDocument, a root element
 * or a visual tree asset. Init, RegisterCallbacks and Display are empty, so it looks up no
 * controls, registers no handlers and ignores whatever Display receives.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.Views
{
    public class VolumetricAssetSubSidebarComponentView : View
    {

        public VolumetricAssetSubSidebarComponentView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null) : base(uiDocument, rootVisualElementId, viewId)
        {
        }

        public VolumetricAssetSubSidebarComponentView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId)
        {
        }

        public VolumetricAssetSubSidebarComponentView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset, viewId)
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
