using Dravinor.Views;
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;

namespace Dravinor
{
    /// <summary>
    /// Provides extension methods for Unity's visual element.
    /// </summary>
    public static class VisualElementExtensions
    {

        /// <summary>
        /// Holds at most one pending delayed show or hide per element. Elements stay referenced
        /// here until their item runs or is cleared.
        /// </summary>
        private static readonly Dictionary<VisualElement, IVisualElementScheduledItem> scheduledItems
            = new Dictionary<VisualElement, IVisualElementScheduledItem>();

        private static void ClearScheduledItem(VisualElement element)
        {
            if (scheduledItems.ContainsKey(element)) {
                scheduledItems[element].Pause();
                scheduledItems.Remove(element);
            }
        }

        private static void AddScheduledItem(IVisualElementScheduledItem scheduledItem)
        {
            VisualElement element = scheduledItem.element;
            // A newer delayed call replaces the older one and pauses it, so only the latest
            // delayed request takes effect.
            if (scheduledItems.ContainsKey(element)) {
                scheduledItems[element].Pause();
                scheduledItems[element] = scheduledItem;
            }
            else {
                scheduledItems.Add(element, scheduledItem);
            }
        }

        public static bool IsVisible(this VisualElement visualElement)
        {
            // Uses the resolved style, so USS rules count as well as inline styles. The delayed
            // methods look only at the inline style.
            return visualElement.resolvedStyle.display != DisplayStyle.None;
        }

        public static void FocusParent(this VisualElement visualElement)
        {
            // The search starts with the element itself and walks the physical hierarchy, so the
            // element wins if it is focusable.
            VisualElement parentElement = visualElement;
            while (parentElement != null) {
                if (parentElement.focusable) {
                    parentElement.Focus();
                    break;
                }
                parentElement = parentElement.hierarchy.parent;
            }
        }

        /// <summary>
        /// The element itself is never returned, only an ancestor. If no ancestor is a T, the
        /// result is null.
        /// </summary>
        public static T FindFirstParentOfType<T>(this VisualElement visualElement) where T : VisualElement
        {
            T searchedElement;
            do {
                if (visualElement == null) { return default; }
                visualElement = visualElement.parent;
                searchedElement = visualElement as T;
            }
            while (searchedElement == null);
            return searchedElement;
        }

        /// <summary>
        /// Makes this <paramref name="visualElement"/> visible and clears any scheduled item already on this element.
        /// </summary>
        public static void Show(this VisualElement visualElement)
        {
            // Cancelling a pending delayed hide first keeps it from hiding the element after this
            // call.
            ClearScheduledItem(visualElement);
            visualElement.style.display = DisplayStyle.Flex;
        }

        /// <summary>
        /// Makes this <paramref name="visualElement"/> visible in the specified <paramref name="milliseconds"/> and clears
        /// any scheduled item already on this element.
        /// </summary>
        public static void ShowAfterMiliseconds(this VisualElement visualElement, long milliseconds)
        {
            // If the inline display is already Flex, nothing is scheduled, and any pending delayed
            // hide is left in place.
            if (visualElement.style.display != DisplayStyle.Flex) {
                AddScheduledItem(
                    visualElement.schedule.Execute(() =>
                    {
                        visualElement.style.display = DisplayStyle.Flex;
                        // Drops this element's dictionary entry once the change is applied, so it
                        // holds no finished item.
                        ClearScheduledItem(visualElement);
                    }).StartingIn(milliseconds)
                );
            }
        }

        public static void ToggleVisibility(this VisualElement visualElement)
        {
            // Decided by the resolved display, so an element hidden by a USS rule is shown here.
            if (visualElement.IsVisible()) {
                visualElement.Hide();
            }
            else {
                visualElement.Show();
            }
        }

        /// <summary>
        /// Makes this <paramref name="visualElement"/> invisible and clears any scheduled item already on this element.
        /// </summary>
        public static void Hide(this VisualElement visualElement)
        {
            // Cancelling a pending delayed show first keeps it from showing the element again
            // after this hide.
            ClearScheduledItem(visualElement);
            visualElement.style.display = DisplayStyle.None;
        }

        /// <summary>
        /// Hides this <paramref name="visualElement"/> in the specified <paramref name="milliseconds"/> and clears
        /// any scheduled item already on this element.
        /// </summary>
        public static void HideAfterMiliseconds(this VisualElement visualElement, long milliseconds)
        {
            // If the inline display is already None, nothing is scheduled, and any pending delayed
            // show is left in place.
            if (visualElement.style.display != DisplayStyle.None) {
                AddScheduledItem(
                    visualElement.schedule.Execute(() =>
                    {
                        visualElement.style.display = DisplayStyle.None;
                        ClearScheduledItem(visualElement);
                    }).StartingIn(milliseconds)
                );
            }
        }

        public static void SetVisible(this VisualElement visualElement, bool visible)
        {
            if (visible) {
                visualElement.Show();
            }
            else {
                visualElement.Hide();
            }
        }

        /// <summary>
        /// Clear and remove this <paramref name="visualElement"/> from it's parent.
        /// </summary>
        public static void Delete(this VisualElement visualElement)
        {
            // Children are cleared before the element leaves its parent.
            visualElement.Clear();
            visualElement.RemoveFromHierarchy();
        }

        public static void Add(this VisualElement visualElement, View view)
        {
            // Only the view's root element goes into the tree.
            visualElement.Add(view.RootVisualElement);
        }

        public static VisualElement CreateChild(this VisualElement parent, params string[] classes)
        {
            return new VisualElement()
                .AddClass(classes)
                .AddTo(parent);
        }

        public static T CreateChild<T>(this VisualElement parent, params string[] classes) where T : VisualElement, new()
        {
            return new T()
                .AddClass(classes)
                .AddTo(parent);
        }

        public static T AddTo<T>(this T child, VisualElement parent) where T : VisualElement
        {
            parent.Add(child);
            return child;
        }

        public static T AddClass<T>(this T visualElement, params string[] classes) where T : VisualElement
        {
            // Null or empty class names are skipped, so callers can pass optional classes without
            // checking them.
            foreach (var _class in classes) {
                if (!String.IsNullOrEmpty(_class)) {
                    visualElement.AddToClassList(_class);
                }
            }
            return visualElement;
        }

        public static T WithManipulator<T>(this T visualElement, IManipulator manipulator) where T : VisualElement
        {
            visualElement.AddManipulator(manipulator);
            return visualElement;
        }

        /// <summary>
        /// Shows the <paramref name="visualElement"/> and
        /// <see cref="Focusable.Focus()"/> on its child with the given <paramref name="elementIndex"/>.
        /// </summary>
        /// <param name="visualElement"></param>
        /// <param name="elementIndex">Index of the child element from the visual element.</param>
        public static void ShowAndFocus(this VisualElement visualElement, int elementIndex = 0)
        {
            visualElement.Show();
            // The index counts children of contentContainer, which can differ from the element's
            // hierarchy children.
            visualElement.contentContainer.ElementAt(elementIndex)?.Focus();
        }

        /// <summary>
        /// Shows the <paramref name="visualElement"/> and will <see cref="Focusable.Focus()"/> on the
        /// first focusable occurrence of <typeparamref name="T"/> among its direct children,
        /// descending recursively into children that are not of type <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">Type of the child element to focus.</typeparam>
        public static void ShowAndFocus<T>(this VisualElement visualElement) where T : VisualElement
        {
            ShowAndFocusFirst<T>(visualElement);
        }

        private static bool ShowAndFocusFirst<T>(VisualElement visualElement) where T : VisualElement
        {
            visualElement.Show();
            foreach (VisualElement child in visualElement.Children()) {
                if (child is T targetElement) {
                    if (targetElement.focusable) {
                        targetElement.Focus();
                        return true;
                    }
                    continue;
                }
                // The descent calls Show on every non-T child it enters, so those children become
                // visible too.
                if (ShowAndFocusFirst<T>(child)) {
                    return true;
                }
            }
            return false;
        }

        public static void EnableTooltip(this VisualElement visualElement)
        {
            // Every call adds another manipulator, and all of them drive the single shared
            // UiManager.Tooltip.
            visualElement.AddManipulator(new TooltipManipulator(UiManager.Tooltip));
        }

    }
}
