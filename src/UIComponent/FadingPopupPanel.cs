/*
 * Builds a floating popup whose visible panel fades in and out by stepping its opacity on a
 * scheduled timer, and hides itself when focus leaves it unless pinned. The constructor assembles
 * a heading row with a label, a pin button and a close button above a content area, and reroutes
 * contentContainer so children added to the popup land in that content area. Subclasses call Show,
 * which refreshes the heading from the virtual Header and HeaderIcon, starts the fade-in and
 * focuses the panel; Hide runs the reverse. Show and Hide share one scheduled task, and each
 * cancels the other's fade before starting its own.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.UIComponent
{
    public class FadingPopupPanel : VisualElement
    {
        private const string UNITY_CONTAINER_NAME = "unity-content-container";

        private static readonly string stylesResource = "Uss/PopupPanelStyleSheet";


        private static readonly string ussClassName = "popup-panel";
        private static readonly string ussContainer = ussClassName + "__container";
        private static readonly string ussHeadingBack = ussClassName + "__heading-area";
        private static readonly string ussHeading = ussClassName + "__heading";
        private static readonly string ussPinButton = ussClassName + "__pin-button";
        private static readonly string ussCloseButton = ussClassName + "__close-button";
        private static readonly string ussContentBack = ussClassName + "__content-area";

        protected readonly VisualElement MainPanel;
        private readonly VisualElement content;
        private IVisualElementScheduledItem task;
        private readonly DragManipulator dragger;

        private CustomLabel headerLabel;
        private CustomButton pinButton;
        private CustomButton closeButton;

        [UxmlAttribute]
        private int FadeTime { get { return 5; } }

        [UxmlAttribute]
        protected virtual string Header { get { return "Popup"; } }

        [UxmlAttribute]
        protected virtual string HeaderIcon { get { return null; } }
        [UxmlAttribute]
        protected virtual bool IsPinned { get; set; }


        protected FadingPopupPanel()
        {
            styleSheets.Add(Resources.Load<StyleSheet>(stylesResource));

            AddToClassList(ussContainer);
            // The outer element ignores pointer picking, so only MainPanel, which picks by
            // position and can take focus, catches clicks and the focus events that the auto-hide
            // relies on.
            pickingMode = PickingMode.Ignore;

            MainPanel = new VisualElement()
            {
                pickingMode = PickingMode.Position,
                focusable = true
            };

            MainPanel.AddToClassList(ussClassName);
            MainPanel.focusable = true;
            // Added through hierarchy rather than Add, because Add is routed to contentContainer,
            // which is the content area assigned further down and still null at this point.
            hierarchy.Add(MainPanel);

            dragger = new DragManipulator(OnDraggerClicked, null, true);
            MainPanel.AddManipulator(dragger);

            var headingArea = new VisualElement();
            headingArea.AddToClassList(ussHeadingBack);
            MainPanel.Add(headingArea);

            // Header is virtual and is read here before any subclass constructor body runs, so
            // Show reads it again to pick up the final value.
            headerLabel = new CustomLabel { value = Header, Variant = CustomLabel.Variants.Body1 };
            headerLabel.AddToClassList(ussHeading);
            headingArea.Add(headerLabel);

            pinButton = new CustomButton
            {
                IconPath = "UI/Icons/Actions/label",
                Variant = CustomButton.ButtonVariants.GHOST
            };
            pinButton.Button.clicked += TogglePin;
            pinButton.AddToClassList(ussPinButton);
            headingArea.Add(pinButton);

            closeButton = new CustomButton
            {
                IconPath = "UI/Icons/Actions/close",
                Variant = CustomButton.ButtonVariants.GHOST
            };
            closeButton.Button.clicked += Hide;
            closeButton.AddToClassList(ussCloseButton);
            headingArea.Add(closeButton);

            content = new VisualElement();
            content.AddToClassList(ussContentBack);
            MainPanel.Add(content);

            // Starting hidden at opacity zero makes the first Show fade in from fully transparent.
            SetStartVisibility(false);
        }

        protected override void HandleEventBubbleUp(EventBase evt)
        {
            base.HandleEventBubbleUp(evt);

            // Focus leaving a pinned panel is swallowed, so the popup stays open.
            if (evt.eventTypeId == FocusOutEvent.TypeId())
            {
                if (IsPinned)
                {
                    evt.StopPropagation();
                    return;
                }

                var relatedTarget = (evt as FocusOutEvent).relatedTarget as VisualElement;

                // No element receives the focus, so nothing can keep the popup open and it hides.
                if (relatedTarget is null)
                {
                    Hide();
                    return;
                }

                // Focus that moves inside this popup, to an element named unity-content-container,
                // or onto any element with the popup-panel class keeps it open; focus that moves
                // anywhere else closes it.
                if (!Contains(relatedTarget) && !(relatedTarget.name == UNITY_CONTAINER_NAME) && !relatedTarget.ClassListContains(ussClassName))
                {
                    Hide();
                }
            }
        }

        public override VisualElement contentContainer => content;

        protected void Show()
        {
            // Pausing and dropping the current task stops a Hide fade still in progress, so the
            // two timers never push opacity in opposite directions.
            task?.Pause();
            task = null;
            headerLabel.Text = Header;
            headerLabel.IconPath = HeaderIcon;
            UpdatePinButtonVisualState();

            if (FadeTime > 0)
            {
                style.visibility = Visibility.Visible;
                style.opacity = 0;
                // Each tick adds 0.1 to the resolved opacity, clamped to 1, every FadeTime
                // milliseconds until it reaches 1; starting from 0 that takes ten steps, at least
                // 50 ms with the fixed FadeTime of 5.
                task = schedule.Execute(() => style.opacity = Mathf.Clamp01(resolvedStyle.opacity + 0.1f))
                               .Every(FadeTime)
                               .Until(() => resolvedStyle.opacity >= 1);
            }
            else
            {
                style.visibility = Visibility.Visible;
                style.opacity = 1;
            }

            // Focusing the panel lets a later FocusOut event reach HandleEventBubbleUp and close
            // the popup.
            MainPanel.Focus();
        }

        public virtual void Hide()
        {
            task?.Pause();
            task = null;
            MainPanel.Blur();

            if (FadeTime > 0)
            {
                // Mirrors the fade-in by taking 0.1 off per tick; once opacity reaches 0 the
                // element is also set to hidden, which keeps its layout space but stops it being
                // drawn.
                task = schedule.Execute(() =>
                               {
                                   var number = Mathf.Clamp01(resolvedStyle.opacity - 0.1f);
                                   style.opacity = number;

                                   if (number <= 0)
                                   {
                                       style.visibility = Visibility.Hidden;
                                   }
                               })
                               .Every(FadeTime)
                               .Until(() => resolvedStyle.opacity <= 0);
            }
            else
            {
                style.visibility = Visibility.Hidden;
                style.opacity = 0;
            }
        }

        private void SetStartVisibility(bool isVisible)
        {
            if (isVisible)
            {
                style.visibility = Visibility.Visible;
                style.opacity = 1;
            }
            else
            {
                style.visibility = Visibility.Hidden;
                style.opacity = 0;
            }
        }

        private void OnDraggerClicked()
        {
            _ = dragger.FreeMoving;
        }

        private void TogglePin()
        {
            // Pinning only changes how FocusOut is handled; the close button still calls Hide
            // while the popup is pinned.
            IsPinned = !IsPinned;
            UpdatePinButtonVisualState();
        }

        /// <summary>
        /// The pinned USS class styles the button, and Show calls this too so the look matches
        /// IsPinned after a subclass has changed it.
        /// </summary>
        private void UpdatePinButtonVisualState()
        {
            if (IsPinned)
            {
                pinButton.AddToClassList("pinned");
            }
            else
            {
                pinButton.RemoveFromClassList("pinned");
            }
        }
    }
}
