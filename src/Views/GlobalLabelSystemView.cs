/*
 * Declares a label system view whose setup, callback and display steps are empty, so it adds
 * nothing beyond the base View.
 */
using Dravinor.UIComponent;
using Dravinor.Views;
using UnityEngine.UIElements;
using Dravinor.ViewModels;

namespace Dravinor.Views
{
    public class GlobalLabelSystemView : View
    {
        /// <summary>
        /// Each constructor only passes its arguments to the matching base View constructor.
        /// </summary>
        public GlobalLabelSystemView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null) : base(uiDocument, rootVisualElementId, viewId) { }
        public GlobalLabelSystemView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId) { }
        public GlobalLabelSystemView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset, viewId) { }

        protected override void Init() { }
        protected override void RegisterCallbacks() { }
        public override void Display(in object obj) { }
    }
}
