/*
 * Shows a shared Tooltip when the pointer enters the target element and closes it when the pointer
 * leaves. Callers pass in the Tooltip, and every element using this manipulator drives that same
 * instance.
 */
using Dravinor.UIComponent;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor
{
    public class TooltipManipulator : Manipulator
    {
        private readonly Tooltip tooltip;

        public TooltipManipulator(Tooltip tooltip)
        {
            this.tooltip = tooltip;
        }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<MouseEnterEvent>(MouseIn);
            target.RegisterCallback<MouseOutEvent>(MouseOut);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            // Passing the same method groups removes the handlers that RegisterCallbacksOnTarget
            // added.
            target.UnregisterCallback<MouseEnterEvent>(MouseIn);
            target.UnregisterCallback<MouseOutEvent>(MouseOut);
        }

        private void MouseIn(MouseEnterEvent e)
        {
            // The target is passed so the tooltip can place itself against the hovered element.
            tooltip.Show(target);
        }

        private void MouseOut(MouseOutEvent e)
        {
            tooltip.Close();
        }
    }
}
