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

        private bool isPressed;
        private bool isDragging;
        private Vector2 pressPosition;
        private Vector2 translateAtPress;

        /// <summary>
        /// As given at construction; the target is dragged anywhere either way.
        /// </summary>
        public bool FreeMoving { get; }

        /// <param name="onClicked">Called when the target is pressed and released without a drag.</param>
        /// <param name="handle">The element to drag by; unused: any part of the target drags it.</param>
        /// <param name="freeMoving">Whether the target may move anywhere; kept as FreeMoving.</param>
        public DragManipulator(Action onClicked, VisualElement handle, bool freeMoving)
        {
            this.onClicked = onClicked;
            FreeMoving = freeMoving;
        }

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
            if (evt.button != (int)MouseButton.LeftMouse || !StartsOnTarget(evt.target as VisualElement))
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
        /// A press starts a drag only when no focusable element lies between the pressed element
        /// and the target.
        /// </summary>
        private bool StartsOnTarget(VisualElement pressed)
        {
            for (var element = pressed; element != null; element = element.parent)
            {
                if (element == target)
                    return true;
                if (element.focusable)
                    return false;
            }
            return false;
        }
    }
}
