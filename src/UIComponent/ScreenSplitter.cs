using UnityEngine;
using UnityEngine.UIElements;
using Dravinor.Models;

namespace Dravinor.UIComponent
{
    /// <summary>
    /// This class represents a screen splitter component, <see cref="ScreenSplitter"/> that splits screen as desired as can be used in <see cref="SplitscreenPage"/>.
    /// </summary>
    [UxmlElement]
    internal partial class ScreenSplitter : TwoPaneSplitView
    {
        /// <summary>
        /// Two-pane split view whose fixed pane, orientation and size are applied from, and copied
        /// back to, a SplitscreenSettingModel.
        /// </summary>
        public static readonly string UssClassName = "screen-splitter";
        /// <summary>
        /// Also serves as the "no size known" marker. A stored dimension equal to this is treated
        /// as unset and recalculated.
        /// </summary>
        public static readonly Vector2 DEFAULT_FIXED_PANE_DIMENSION = new(500, 500);
        public const int FIXED_PANE_INDEX = 0;

        /// <summary>
        /// Initilaizes screen splitter with default settings and adds its USS class.
        /// </summary>
        public ScreenSplitter()
        {
            AddToClassList(UssClassName);
        }

        /// <summary>
        /// Initilaizes screen splitter with <see cref="fixPaneIndex"/>, <see cref="Vector2"/> and <see cref="TwoPaneSplitViewOrientation" /> value.
        /// </summary>
        public ScreenSplitter(int fixPaneIndex, Vector2 dimension, TwoPaneSplitViewOrientation splitViewOrientation) : base(fixPaneIndex, splitViewOrientation == TwoPaneSplitViewOrientation.Horizontal ? dimension.x : dimension.y, splitViewOrientation)
        {
        }

        #region STATIC METHODS
        /// <summary>
        /// Initialies and sets the state of <paramref name="screenSplitter"/> as provided by <paramref name="splitscreenSetting"/>
        /// </summary>
        /// <param name="screenSplitter">Initialized instance of Screen Splitter</param>
        /// <param name="splitscreenSetting">State of Screen Splitter loaded from storage</param>
        /// <param name="doesReinitializeDimensions">Do you want to reinitialize dimensions? In most cases required after window size change</param>
        public static void ApplySplitscreenSettingToScreenSplitter(ScreenSplitter screenSplitter, SplitscreenSettingModel splitscreenSetting, bool doesReinitializeDimensions)
        {
            // If panel id is not integer than return
            if (!int.TryParse(splitscreenSetting.PanelId, out int panelId))
            {
                // The splitter is left unchanged when the panel id is not numeric.
                Logger.LogError($"Cannot parse {splitscreenSetting.PanelId} to integer. Is format correct?");
                return;
            }

            var fixedPaneIndex = splitscreenSetting.FixPaneIndex;
            // && binds before ||, so settings apply only when pane index 0 pairs with an even
            // panel id or index 1 with an odd one. Any other pairing leaves the splitter
            // untouched.
            if (fixedPaneIndex == FIXED_PANE_INDEX && panelId % 2 == 0 || fixedPaneIndex == 1 && panelId % 2 == 1
                || fixedPaneIndex == 0 && panelId == 2 || fixedPaneIndex == 1 && panelId == 3)
            {
                screenSplitter.fixedPaneIndex = fixedPaneIndex;
                screenSplitter.orientation = splitscreenSetting.SplitViewOrientation;
                SetFixedPaneInitialDimension(screenSplitter, splitscreenSetting.Dimension, doesReinitializeDimensions);
            }
        }

        /// <summary>
        /// Set fixed pane dimension to <see cref="ScreenSplitter"/> <paramref name="screenSplitter"/>
        /// </summary>
        /// <param name="screenSplitter">Instance of current <see cref="ScreenSplitter" /></param>
        /// <param name="dimension">Dimension of splitter</param>
        /// <param name="doesReCalculateDimension">Do you want to recalculate the dimension intead of using provided value</param>
        private static void SetFixedPaneInitialDimension(ScreenSplitter screenSplitter, Vector2 dimension, bool doesReCalculateDimension = false)
        {
            // Uses the saved size on the axis matching the orientation. A missing size, or a
            // request to recalculate, falls back to half of the splitter's resolved size.
            Vector2 fixedPaneDimension;
            if (screenSplitter.orientation == TwoPaneSplitViewOrientation.Horizontal)
            {
                if (dimension != DEFAULT_FIXED_PANE_DIMENSION && doesReCalculateDimension == false)
                {
                    // To trigger change, a new value has to be provided, So up the value to 1
                    if (Mathf.Approximately(screenSplitter.fixedPaneInitialDimension, dimension.x))
                    {
                        // The split view only reacts to a changed value. A saved 300 that equals
                        // the current 300 is therefore written as 301.
                        screenSplitter.fixedPaneInitialDimension = dimension.x + 1;
                        return;
                    }

                    screenSplitter.fixedPaneInitialDimension = dimension.x;
                    return;
                }
                fixedPaneDimension = InitializedFixedPaneDimension(screenSplitter);
                // If the size is not resolved yet, the current dimension is kept rather than
                // replaced with the marker value.
                if (fixedPaneDimension != DEFAULT_FIXED_PANE_DIMENSION)
                {
                    screenSplitter.fixedPaneInitialDimension = fixedPaneDimension.x;
                }
            }
            else
            {
                if (dimension != DEFAULT_FIXED_PANE_DIMENSION && doesReCalculateDimension == false)
                {
                    // To trigger change, a new value has to be provided, So up the value to 1
                    if (Mathf.Approximately(screenSplitter.fixedPaneInitialDimension, dimension.y))
                    {
                        screenSplitter.fixedPaneInitialDimension = dimension.y + 1;
                        return;
                    }

                    screenSplitter.fixedPaneInitialDimension = dimension.y;
                    return;
                }

                // When the app is launch and settings for splitscreen is loaded, the window size is not actually known
                // i.e the initial size value of the elements is NaN or 100
                // We can workaround this problem by using these strategies
                // 1. Use delay after app launch and then load the settings
                // 2. Use the visual element at start to calculate the initial value which seems to work perfectly since
                // the app is already loaded and the settings is just applied.
                fixedPaneDimension = InitializedFixedPaneDimension(screenSplitter);
                if (fixedPaneDimension != DEFAULT_FIXED_PANE_DIMENSION)
                {
                    screenSplitter.fixedPaneInitialDimension = fixedPaneDimension.y;
                }
            }
        }

        /// <summary>
        /// Sets initial value of fixed pane dimension to half of parent <paramref name="parentVisualElement"/> <see cref="VisualElement.resolvedStyle" />.
        /// </summary>
        /// <param name="parentVisualElement">Parent <see cref="VisualElement"/> </param>
        public static Vector2 InitializedFixedPaneDimension(in VisualElement parentVisualElement)
        {
            // Float number is accurate .5f is needed to center the element perfectly
            Vector2 fixedPaneDimension = new(parentVisualElement.resolvedStyle.width / 2, (parentVisualElement.resolvedStyle.height / 2));
            // Check if it is NaN because Equals(NaN, NaN) always returns true
            if (fixedPaneDimension != fixedPaneDimension)
            {
                // Reached when either half is NaN, because a NaN component makes the vector
                // compare unequal to itself. The marker value tells callers no size is known yet.
                fixedPaneDimension = DEFAULT_FIXED_PANE_DIMENSION;
            }

            // For example, a parent resolved at 1200 × 800 gives (600, 400).
            return fixedPaneDimension;
        }

        /// <summary>
        /// Copy information from current instance of <see cref="ScreenSplitter"/>
        /// to <paramref name="splitscreenSettingModel"/> <see cref="SplitscreenSettingModel"/>
        /// </summary>
        /// <param name="screenSplitter">Current instance of <seealso cref="ScreenSplitter" />.</param>
        /// <param name="splitscreenSettingModel"><seealso cref="SplitscreenSettingModel"/> that will be copied to.</param>
        public static void CopyScreenSplitterPropertiesToSplitcreenSetting(ScreenSplitter screenSplitter, SplitscreenSettingModel splitscreenSettingModel)
        {
            splitscreenSettingModel.SplitViewOrientation = screenSplitter.orientation;
            splitscreenSettingModel.FixPaneIndex = screenSplitter.fixedPaneIndex;
            if (screenSplitter.orientation == TwoPaneSplitViewOrientation.Horizontal)
            {
                // Only the axis that matches the orientation carries the real size. The other
                // holds the marker value, so restoring reads the right component.
                splitscreenSettingModel.Dimension = new Vector2(screenSplitter.fixedPaneInitialDimension, DEFAULT_FIXED_PANE_DIMENSION.y);
            }
            else
            {
                splitscreenSettingModel.Dimension = new Vector2(DEFAULT_FIXED_PANE_DIMENSION.x, screenSplitter.fixedPaneInitialDimension);
            }
        }
        #endregion
    }
}
