/*
 * Base for views whose content does not depend on data: Display does nothing, while subclasses
 * still supply Init and RegisterCallbacks to build and wire the fixed content.
 */
using System;
using UnityEngine.UIElements;

namespace Dravinor.Views
{
    [Serializable]
    public abstract class StaticView : View
    {
        public StaticView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null) : base(uiDocument, rootVisualElementId, viewId)
        {
        }

        public StaticView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId)
        {
        }

        public StaticView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset, viewId)
        {
        }

        /// <summary>
        /// Leaves this method body empty as <see cref="StaticView"/>s are static.
        /// </summary>
        public override void Display(in object obj) { }
    }
}
