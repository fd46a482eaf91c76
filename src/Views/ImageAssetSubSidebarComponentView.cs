/*
 * Declares a sub sidebar view type for image assets whose setup, callback and display steps do
 * nothing, so it adds no behavior beyond the base View.
 */
using BitMiracle.LibTiff.Classic;
using Dravinor.Views;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.Views
{
    public class ImageAssetSubSidebarComponentView: View
    {
        /// <summary>
        /// Each constructor only hands its arguments to the matching base View constructor.
        /// </summary>
        public ImageAssetSubSidebarComponentView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null) : base(uiDocument, rootVisualElementId, viewId) { }
        public ImageAssetSubSidebarComponentView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId) { }
        public ImageAssetSubSidebarComponentView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset, viewId) { }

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
