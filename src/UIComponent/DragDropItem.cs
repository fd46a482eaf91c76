/*
 * A row for DragDropContainer: a content slot holding a vertical-grip icon, plus a "drag-over"
 * class that the container toggles while a dragged item hovers over this one. Because
 * contentContainer points at the inner container, ordinary Add calls and UXML children land inside
 * it instead of directly under this element.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.UIComponent
{
    [UxmlElement]
    public partial class DragDropItem : VisualElement
    {
        private static readonly string itemClassName = "drag-drop-item";

        private static readonly string iconClassName = "drag-drop-item-icon";
        private static readonly string iconContainerClassName = "drag-drop-item-icon-container";
        private static readonly string contentClassName = "drag-drop-item-content";

        public Icon Icon;
        public VisualElement IconContainer;
        /// <summary>
        /// Redirects Add, and children declared in UXML, into the inner content element.
        /// </summary>
        public override VisualElement contentContainer => container;
        private bool disable;
        [UxmlAttribute]
        public bool Disable
        {
            get => disable;
            set
            {
                disable = value;
                IconContainer.SetVisible(!disable);
            }
        }
        private VisualElement container;
        public DragDropItem()
        {
            AddToClassList(itemClassName);
            container = new();
            container.AddToClassList(contentClassName);
            // hierarchy.Add bypasses the contentContainer override, so the content element becomes
            // a direct child of this item.
            hierarchy.Add(container);
            Icon = new()
            {
                Path = "UI/Icons/Actions/grip-vertical",
                Variant = Icon.Variants.Small,
            };
            Icon.AddToClassList(iconClassName);
            IconContainer = new();
            IconContainer.AddToClassList(iconContainerClassName);
            IconContainer.Add(Icon);
            // This Add goes through contentContainer, so the grip sits inside the content element
            // ahead of any children added later.
            Add(IconContainer);
        }

        /// <summary>
        /// Adds the highlight class when isOver is true and removes it otherwise, so styles can
        /// mark this row as the drop target.
        /// </summary>
        public void SetDragOver(bool isOver)
        {
            if (isOver)
            {
                AddToClassList("drag-over");
            }
            else
            {
                RemoveFromClassList("drag-over");
            }
        }
    }
}
