/*
 * A side drawer that slides in from the left or right edge by setting its left or right offset,
 * and fades by setting opacity, relying on USS transitions for the motion. Open shows the element,
 * applies the offset (default "0"), sets opacity to 1 and raises EvtOpenChanged. Dismiss applies
 * an off-screen offset, sets opacity to 0 and can raise EvtCloseChanged. When an opacity
 * transition ends, EvtTransitionEnd reports 0 or 1, and at 0 the drawer is hidden. The immediately
 * flag zeroes the transition duration so changes apply at once.
 */
using System.Globalization;
using UnityEngine.UIElements;

namespace Dravinor.UIComponent
{
    [UxmlElement]
    internal partial class DrawerApp : VisualElement
    {


        public static readonly string UssClassName = "drawer-app";

        static readonly string placementLeftUssClassName = $"{UssClassName}__placement--left";
        static readonly string placementRightUssClassName = $"{UssClassName}__placement--right";

        PlacementVariants placement;
        string width = string.Empty;
        bool relative;

        /// <summary>
        /// Set only by Open and Dismiss here.
        /// </summary>
        public bool IsOpen = false;

        [UxmlAttribute]
        public PlacementVariants Placement
        {
            get => placement;
            set
            {
                placement = value;
                // No change check is made, so assigning the same placement re-applies its class.
                UpdatePlacement();

            }
        }
        [UxmlAttribute]
        public string Width
        {
            get => width;
            set
            {
                if (width != value)
                {
                    width = value;
                    UpdateWidth();
                }
            }
        }
        [UxmlAttribute]
        public bool Relative
        {
            get => relative;
            set
            {
                if (relative != value)
                {
                    relative = value;

                }
            }
        }

        public DrawerApp()
        {
            AddToClassList(UssClassName);
        }

        /// <summary>
        /// The empty handlers let these events be invoked without null checks.
        /// </summary>
        public event System.Action<int> EvtTransitionEnd = (a) => { };
        public event System.Action<StateOpenVariants, bool> EvtOpenChanged = (a, b) => { };
        public event System.Action EvtCloseChanged = () => { };
        protected override void HandleEventBubbleUp(EventBase evt)
        {
            base.HandleEventBubbleUp(evt);
            // Opacity transitions of children bubble here as well. The branches below read this
            // element's inline opacity, so they act only when it has been set to exactly 0 or 1.
            if (evt.eventTypeId == EventBase<TransitionEndEvent>.TypeId() &&
                    (evt as TransitionEndEvent).AffectsProperty("opacity"))
            {
                if (style.opacity == 0)
                {
                    EvtTransitionEnd(0);

                    // Hiding waits until the fade-out finishes, so the fade stays visible.
                    this.Hide();

                }
                if (style.opacity == 1)
                {
                    EvtTransitionEnd(1);

                }
            }
        }

        void UpdatePlacement()
        {
            // Each case sets one side's class and removes the other, so at most one placement
            // class is present.
            switch (placement)
            {
                case PlacementVariants.Left:
                    RemoveFromClassList(placementRightUssClassName);
                    AddToClassList(placementLeftUssClassName);
                    break;
                case PlacementVariants.Right:
                    AddToClassList(placementRightUssClassName);
                    RemoveFromClassList(placementLeftUssClassName);
                    break;
                default:
                    break;
            }
        }

        void UpdateWidth()
        {
            // A value ending in "%" is read as a percentage of the parent width, for example "40%"
            // gives 40%.
            if (!string.IsNullOrEmpty(width) && width.Substring(width.Length - 1, 1) == "%")
            {
                // Parsed with the invariant culture; a non-numeric prefix such as "abc%" throws
                // FormatException.
                style.width = Length.Percent(float.Parse(width.Substring(0, width.Length - 1), CultureInfo.InvariantCulture));
            }
            else if (width != "" && width != null)
            {
                // A plain integer is taken as pixels; "300" gives 300px, while "12.5" or "300px"
                // throw FormatException.
                style.width = int.Parse(width);
            }
            else
            {
                // A null or empty width lets layout size the drawer.
                style.width = StyleKeyword.Auto;
            }

        }
        void UpdateRight(string value)
        {
            // Unlike UpdateLeft, null is not skipped here; int.Parse(null) throws
            // ArgumentNullException.
            style.right = int.Parse(value);
        }
        void UpdateLeft(string value)
        {
            if (value != null)
            {
                style.left = int.Parse(value);
            }
        }

        public void Dismiss(string value = null, bool fireEvent = true, bool immediately = false)
        {

            // With no explicit value, the drawer moves off by its own width, for example a width
            // of "300" gives "-300"; a percent or unset width uses the laid-out width.
            string moveOut = value ?? "-" + (int.TryParse(width, out int widthPixels) ? widthPixels : float.IsNaN(resolvedStyle.width) ? 0 : (int)resolvedStyle.width);
            // IsOpen is set before any event fires, so handlers already see the closed state.
            IsOpen = false;
            if (!immediately)
            {
                // Clearing the inline duration falls back to the USS duration and undoes a zero
                // left by an earlier immediate call.
                style.transitionDuration = StyleKeyword.Null;
            }

            if (fireEvent)
            {
                EvtCloseChanged();
            }


            if (placement == PlacementVariants.Right)
            {
                // When an explicit value is given, the right offset is left as it is and only the
                // fade runs.
                if (value == null)
                {
                    UpdateRight(moveOut);
                }
                style.opacity = 0;

                if (immediately)
                {
                    // A zero duration makes the change apply at once, so no TransitionEndEvent
                    // hides the drawer; it is hidden here directly. A later Dismiss without immediately
                    // restores the styled duration.
                    style.transitionDuration = new() { new TimeValue(0) };
                    this.Hide();
                }
            }

            if (placement == PlacementVariants.Left)
            {

                // moveOut equals value when one is supplied, so the left side always moves.
                UpdateLeft(moveOut);
                style.opacity = 0;

                if (immediately)
                {
                    style.transitionDuration = new() { new TimeValue(0) };
                    this.Hide();
                }


            }
        }

        public void Open(string value = "0", StateOpenVariants status = StateOpenVariants.CloseOthers, bool isBringToFront = true, bool immediately = false)
        {
            IsOpen = true;
            // The event fires before the drawer is shown, passing status and isBringToFront
            // through for listeners to act on.
            EvtOpenChanged(status, isBringToFront);

            this.Show();

            // A non-immediate Open does not reset the duration, so a zero left by an earlier
            // immediate call persists until a Dismiss without immediately.
            if (immediately)
            {
                style.transitionDuration = new() { new TimeValue(0) };
            }

            if (placement == PlacementVariants.Right)
            {
                UpdateRight(value);

                // The fade-in's TransitionEndEvent later raises EvtTransitionEnd(1).
                style.opacity = 1;
            }

            if (placement == PlacementVariants.Left)
            {
                UpdateLeft(value);
                style.opacity = 1;
            }
        }

        public enum PlacementVariants
        {
            Left,
            Right
        }
        /// <summary>
        /// Only passed through EvtOpenChanged; the drawer itself does not read it.
        /// </summary>
        public enum StateOpenVariants
        {
            CloseOthers,
            KeepOthers
        }


    }

}
