/*
 * A View with no behaviour: Display, Init and RegisterCallbacks do nothing, so it fits wherever a
 * View instance is needed without content.
 */
using System;
using UnityEngine.UIElements;

namespace Dravinor.Views
{
    [Serializable]
    public class EmptyView : View
    {
        /// <summary>
        /// The named argument selects the VisualElement constructor, since a bare null would match
        /// several overloads.
        /// </summary>
        public EmptyView() : base(rootVisualElement: null)
        {
        }

        public EmptyView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null) : base(uiDocument, rootVisualElementId, viewId)
        {
        }

        public EmptyView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId)
        {
        }

        public EmptyView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset, viewId)
        {
        }

        public override void Display(in object obj)
        {
        }

        protected override void RegisterCallbacks(){}
        protected override void Init(){}
    }
}
