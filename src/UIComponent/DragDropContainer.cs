/*
 * Hosts a list of DragDropItem elements inside an inner container and turns mouse drags into
 * reorder requests. On mouse down over an item, that item becomes the dragged one and the mouse is
 * captured. Mouse moves translate it with the pointer and highlight the item beneath it. On mouse
 * up, capture is released, the translation is reset and EvtItemReordered is raised with the two
 * indices. The container never moves items itself; subscribers must do that. The items list and
 * the inner container's children change together through AddItem, RemoveItem and Clear.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.UIComponent
{
    [UxmlElement]
    public partial class DragDropContainer : VisualElement
    {
        private static readonly string containerClassName = "drag-drop-container";
        private static readonly string itemsContainerClassName = "drag-drop-items-container";

        /// <summary>
        /// Indices reported by EvtItemReordered are positions in this list.
        /// </summary>
        private List<DragDropItem> items = new();
        private VisualElement itemsContainer;
        /// <summary>
        /// Set by OnMouseDown when the press lands on an item, and cleared by OnMouseUp.
        /// </summary>
        private DragDropItem draggingItem;
        private Vector2 dragStartPosition;
        /// <summary>
        /// The item under the pointer at the last move past the drag threshold, or null when no
        /// other item was under it.
        /// </summary>
        private DragDropItem lastHoverItem;
        [UxmlAttribute]
        public bool Disable
        {
            get => disable;
            set
            {
                disable = value;
                // No change check is made, so every assignment re-applies grip visibility to the
                // current children. Items added afterwards keep their own setting.
                UpdateItems();
            }
        }

        private bool disable;
        /// <summary>
        /// Raised with (draggedIndex, targetIndex) taken from items.
        /// </summary>
        public event System.Action<int, int> EvtItemReordered;

        public DragDropContainer()
        {
            AddToClassList(containerClassName);
            itemsContainer = new VisualElement();
            itemsContainer.AddToClassList(itemsContainerClassName);
            Add(itemsContainer);
            // The handlers sit on the container itself, so mouse events from any item reach them
            // as they bubble up.
            SubcribeEvent();

        }
        public void AddItem(DragDropItem item)
        {

            items.Add(item);

            itemsContainer.Add(item);

        }
        private void UpdateItems()
        {
            foreach (VisualElement child in itemsContainer.Children())
            {
                if (child is DragDropItem item)
                {
                    item.IconContainer.SetVisible(!disable);

                }
            }

        }
        public void SubcribeEvent()
        {
            RegisterCallback<MouseDownEvent>(OnMouseDown);
            RegisterCallback<MouseMoveEvent>(OnMouseMove);
            RegisterCallback<MouseUpEvent>(OnMouseUp);
        }

        public void RemoveItem(DragDropItem item)
        {
            items.Remove(item);
            itemsContainer.Remove(item);
        }

        public void Clear()
        {
            items.Clear();
            itemsContainer.Clear();
        }

        private void OnMouseDown(MouseDownEvent evt)
        {
            if (disable)
            {
                return;
            }
            // This is the panel-space position, which is the space worldBound uses for
            // hit-testing.
            Vector2 localMousePosition = evt.mousePosition;
            foreach (var item in items)
            {
                if (item.worldBound.Contains(localMousePosition))
                {
                    draggingItem = item;
                    // The start point is kept in the container's local space, because the move
                    // handler subtracts local positions from it.
                    dragStartPosition = evt.localMousePosition;
                    // Capture keeps move and up events coming to this container even after the
                    // pointer leaves it.
                    MouseCaptureController.CaptureMouse(this);
                    break;
                }
            }
        }

        private void OnMouseMove(MouseMoveEvent evt)
        {
            if (disable)
            {
                return;
            }

            if (draggingItem != null)
            {
                // Offset from the press point. For example, a press at (10,40) and a move to
                // (10,70) give a translate of (0,30), so the item follows the pointer.
                var delta = evt.localMousePosition - dragStartPosition;
                draggingItem.style.translate = new Translate(delta.x, delta.y);

                // Hover highlighting is updated only while the distance between dragStartPosition
                // and the pointer's panel position exceeds 5.
                if (Vector2.Distance(dragStartPosition, evt.mousePosition) > 5)
                {
                    var localMousePosition = evt.mousePosition;
                    DragDropItem currentHoverItem = null;
                    foreach (var item in items)
                    {
                        if (item != draggingItem)
                        {
                            var shouldHighlight = item.worldBound.Contains(localMousePosition);
                            // Every other item is re-evaluated, so the highlight leaves items the
                            // pointer has moved off. If bounds overlap, the last matching item in
                            // the list becomes the hover target.
                            item.SetDragOver(shouldHighlight);
                            if (shouldHighlight)
                            {
                                currentHoverItem = item;
                            }
                        }
                    }

                    this.lastHoverItem = currentHoverItem;
                }

                // Stopping propagation keeps the drag's move events from reaching ancestors.
                evt.StopPropagation();
            }
        }

        private void OnMouseUp(MouseUpEvent evt)
        {
            if (disable)
            {
                return;
            }
            if (draggingItem != null)
            {
                MouseCaptureController.ReleaseMouse(this);
                draggingItem.style.translate = new Translate(0, 0);
                // A drop over no item, or a drop that never passed the threshold, raises no event.
                if (lastHoverItem != null && lastHoverItem != draggingItem)
                {
                    int draggedIndex = items.IndexOf(draggingItem);
                    int lastHoverIndex = items.IndexOf(lastHoverItem);
                    // IndexOf returns -1 for an item removed mid-drag, which blocks the event. For
                    // example, dragging item 0 onto item 2 raises (0, 2).
                    if (draggedIndex != -1 && lastHoverIndex != -1 && draggedIndex != lastHoverIndex)
                    {
                        EvtItemReordered?.Invoke(draggedIndex, lastHoverIndex);
                        Logger.LogDebug($"[DragDropContainer]: {draggedIndex} {lastHoverIndex}");
                    }
                }
                // Clears highlighting on every item, since the last move may have left one marked.
                foreach (var item in items)
                {
                    item.SetDragOver(false);
                }
                draggingItem = null;
                lastHoverItem = null;
                evt.StopPropagation();
            }
        }
    }
}
