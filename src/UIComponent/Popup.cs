/*
 * Provides a focusable popup whose children scroll, and which hides itself when focus moves to an
 * unrelated element. Children added through Add go into the inner ScrollView, because
 * contentContainer redirects them there. ScrollViewMode sets the scroll axis and hides the
 * scroller on the other axis. MaxPrimaryDimension then caps the size along the axis that is
 * current when it is set. Changing the mode later does not move an existing cap to the other axis.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.UIComponent
{
    [UxmlElement]
    partial class Popup : VisualElement
    {
        public static readonly string UssClassName = "popup-app";
        public static readonly string PopupAppContainerUssClassName = UssClassName + "__scroll-view";
        private const string UNITY_CONTAINER_NAME = "unity-content-container";

        private readonly ScrollView scrollableContainer;

        /// <summary>
        /// Redirecting contentContainer sends Add calls and UXML child elements into the
        /// ScrollView, while the ScrollView itself is a direct hierarchy child.
        /// </summary>
        public override VisualElement contentContainer => scrollableContainer;

        private ScrollViewMode scrollViewMode;

        private int maxPrimaryDimension;

        [UxmlAttribute]
        public ScrollViewMode ScrollViewMode
        {
            get
            {
                return scrollViewMode;
            }
            set
            {
                if (scrollViewMode != value)
                {
                    // The mode is applied before the field is stored. Assigning the value the
                    // field already has does nothing, including the initial default of Vertical.
                    UpdateScrollViewMode(value);
                    scrollViewMode = value;
                }
            }
        }

        [UxmlAttribute]
        public int MaxPrimaryDimension
        {
            get
            {
                return maxPrimaryDimension;
            }
            set
            {
                if (maxPrimaryDimension != value)
                {
                    maxPrimaryDimension = value;
                    UpdatePrimaryDimension(value);
                }
            }
        }

        public Popup()
        {
            AddToClassList(UssClassName);

            // scrollViewMode still holds its default value here, which is ScrollViewMode.Vertical.
            scrollableContainer = new ScrollView(scrollViewMode);
            // The element must be focusable to receive the FocusOutEvent that closes it.
            focusable = true;
            // hierarchy.Add is needed because a plain Add would go through contentContainer and
            // try to add the ScrollView to itself.
            hierarchy.Add(scrollableContainer);
            scrollableContainer.AddToClassList(PopupAppContainerUssClassName);
        }

        protected override void HandleEventBubbleUp(EventBase evt)
        {
            base.HandleEventBubbleUp(evt);
            if (evt.eventTypeId == EventBase<FocusOutEvent>.TypeId())
            {
                var focusEvent = evt as FocusOutEvent;
                // relatedTarget is the element that is receiving focus. It is null when focus goes
                // to nothing, and then the popup hides.
                var target = focusEvent.relatedTarget as VisualElement;

                if (target == null)
                {
                    this.Hide();
                    return;
                }

                // The popup stays open if focus moves inside it, to an element named
                // unity-content-container, or to any element with the popup-app class. For
                // example, focusing a button in the scrolled content keeps it visible, while
                // focusing an outside text field hides it.
                if (
                    !this.Contains(target) &&
                    target.name != UNITY_CONTAINER_NAME &&
                    !target.ClassListContains(UssClassName)
                )
                {
                    this.Hide();
                }
            }
        }

        void UpdateScrollViewMode(ScrollViewMode scrollViewMode)
        {
            this.scrollableContainer.mode = scrollViewMode;
            switch (scrollViewMode)
            {
                case ScrollViewMode.Vertical:
                    scrollableContainer.horizontalScrollerVisibility = ScrollerVisibility.Hidden;
                    break;
                case ScrollViewMode.Horizontal:
                    scrollableContainer.verticalScrollerVisibility = ScrollerVisibility.Hidden;
                    break;
                // VerticalAndHorizontal leaves both scroller visibilities as they are.
                default:
                    break;
            }
        }

        void UpdatePrimaryDimension(int value)
        {
            // A positive value caps the size in pixels on the primary axis. For example, 200 in
            // Vertical mode sets maxHeight to 200 px. Zero or a negative value removes the cap
            // with None. VerticalAndHorizontal is ignored in both branches.
            if (value > 0)
            {
                switch (ScrollViewMode)
                {
                    case ScrollViewMode.Vertical:
                        style.maxHeight = value;
                        break;
                    case ScrollViewMode.Horizontal:
                        style.maxWidth = value;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                switch (ScrollViewMode)
                {
                    case ScrollViewMode.Vertical:
                        style.maxHeight = StyleKeyword.None;
                        break;
                    case ScrollViewMode.Horizontal:
                        style.maxWidth = StyleKeyword.None;
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
