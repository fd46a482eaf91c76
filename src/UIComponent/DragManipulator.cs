using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.UIComponent
{
    /// <summary>
    /// Lets the user move its target by dragging it with the left mouse button. A press on a
    /// focusable child (a button, field or slider) is left to that child. A press and release
    /// without movement counts as a click.
    /// </summary>
    public class DragManipulator : Manipulator
    {
        /// <summary>
        /// Pixels the pointer must travel before a press becomes a drag.
        /// </summary>
        private const float DRAG_THRESHOLD = 5f;

        private readonly Action onClicked;
        private readonly VisualElement handle;

        private bool isPressed;
        private bool isDragging;
        private Vector2 pressPosition;
        private Vector2 translateAtPress;

        /// <summary>
        /// True: the target can be dragged anywhere. False: it is kept inside its parent's bounds.
        /// </summary>
        public bool FreeMoving { get; }

        /// <param name="onClicked">Called when the target is pressed and released without a drag.</param>
        /// <param name="handle">The element a drag must start on; null for the whole target.</param>
        /// <param name="freeMoving">Whether the target may leave its parent's bounds.</param>
        public DragManipulator(Action onClicked, VisualElement handle = null, bool freeMoving = false)
        {
            this.onClicked = onClicked;
            this.handle = handle;
            FreeMoving = freeMoving;
        }

        private VisualElement Handle => handle ?? target;

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<MouseDownEvent>(OnMouseDown);
            target.RegisterCallback<MouseMoveEvent>(OnMouseMove);
            target.RegisterCallback<MouseUpEvent>(OnMouseUp);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<MouseDownEvent>(OnMouseDown);
            target.UnregisterCallback<MouseMoveEvent>(OnMouseMove);
            target.UnregisterCallback<MouseUpEvent>(OnMouseUp);
        }

        private void OnMouseDown(MouseDownEvent evt)
        {
            if (evt.button != (int)MouseButton.LeftMouse || !StartsOnHandle(evt.target as VisualElement))
                return;

            isPressed = true;
            isDragging = false;
            pressPosition = evt.mousePosition;
            Vector3 translate = target.resolvedStyle.translate;
            translateAtPress = new Vector2(translate.x, translate.y);
        }

        private void OnMouseMove(MouseMoveEvent evt)
        {
            if (!isPressed)
                return;

            // Another element (for example a slider inside the target) owns the mouse.
            if (MouseCaptureController.IsMouseCaptured() && !target.HasMouseCapture())
                return;

            Vector2 delta = evt.mousePosition - pressPosition;
            if (!isDragging)
            {
                if (delta.magnitude < DRAG_THRESHOLD)
                    return;
                // The mouse is captured only once the drag starts, so a plain click still
                // reaches the child that was pressed.
                isDragging = true;
                target.CaptureMouse();
            }

            Vector2 position = translateAtPress + delta;
            if (!FreeMoving)
                position = ClampToParent(position);
            target.style.translate = new Translate(position.x, position.y);
            evt.StopPropagation();
        }

        private void OnMouseUp(MouseUpEvent evt)
        {
            if (!isPressed || evt.button != (int)MouseButton.LeftMouse)
                return;

            isPressed = false;
            if (isDragging)
            {
                isDragging = false;
                if (target.HasMouseCapture())
                    target.ReleaseMouse();
                evt.StopPropagation();
            }
            else
            {
                onClicked?.Invoke();
            }
        }

        /// <summary>
        /// A press starts a drag only inside the handle and not on a focusable element between the
        /// pressed element and the handle.
        /// </summary>
        private bool StartsOnHandle(VisualElement pressed)
        {
            for (var element = pressed; element != null; element = element.parent)
            {
                if (element == Handle)
                    return true;
                if (element.focusable)
                    return false;
            }
            return false;
        }

        private Vector2 ClampToParent(Vector2 position)
        {
            VisualElement parent = target.parent;
            if (parent == null)
                return position;

            Rect layout = target.layout;
            Rect parentLayout = parent.layout;
            // The translation moves the element from its laid-out place; it may move as far as
            // the parent's edges.
            float minX = -layout.xMin;
            float maxX = Mathf.Max(minX, parentLayout.width - layout.xMax);
            float minY = -layout.yMin;
            float maxY = Mathf.Max(minY, parentLayout.height - layout.yMax);
            return new Vector2(Mathf.Clamp(position.x, minX, maxX), Mathf.Clamp(position.y, minY, maxY));
        }
    }
}
