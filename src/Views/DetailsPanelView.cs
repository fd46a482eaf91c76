/*
 * Hosts a scrollable details panel that collects settings sub views, passes their events upward,
 * and scrolls to or highlights the sub view that matches a sidebar tab. Init looks up the scroll
 * view, container and close button, and RegisterCallbacks then wires the close button, so Init
 * must run first. RegisterSubviewEvents forwards hover and selection events from asset setting sub
 * views. It also keeps a reference to a video studio sub view, which both the close button and
 * that view's resume event use. A tab id reduces to a suffix, the suffix picks a sub view type,
 * and a divider inside that sub view gets a timed highlight class.
 */
using System;
using Dravinor.UIComponent;
using UnityEngine.Events;
using UnityEngine.UIElements;

namespace Dravinor.Views
{
    public class DetailsPanelView : View, ICompositeView
    {
        /// <summary>
        /// Public so other code can refer to it; Init queries this id as the ScrollView that holds
        /// the sub views.
        /// </summary>
        public const string PANEL_ID = "settings-panel";

        private const string DETAILS_PANEL = "details-panel";
        private const string DETAILS_PANEL_CONTAINER = "details-panel-container";
        private const string CLOSE_BUTTON = "details-panel__close-button";

        private const string HIGHLIGHT_CLASS_NAME = "divider--highlight";
        private const string TRANSITION_DURATION_500_CLASS_NAME = "transition-duration--500";
        private const string DIVIDER_CLASS_NAME = "divider";

        private ScrollView panel;
        private VisualElement detailsPanelContainer;
        private CustomButton closeButton;
        private VideoStudioPanelView videoStudioPanelView;

        /// <summary>
        /// Static, so it holds the divider last highlighted by any instance; each new highlight
        /// clears the class from it.
        /// </summary>
        private static VisualElement highlightedDivider;

        /// <summary>
        /// Each event starts with an empty handler so Invoke needs no null check.
        /// </summary>
        public event Action EvtDetailPanelClosed = () => {};
        public event Action EvtDetailPanelOpened = () => {};
        public event Action<bool, string> EvtToggleSubSidebarTabSoftHighlight = (a, b) => {};
        public event Action<string> EvtSelectSubSidebarTab = (a) => {};
        public event Action EvtOnRecordingStart = () => { };

        public DetailsPanelView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null) : base(uiDocument, rootVisualElementId, viewId) { }
        public DetailsPanelView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId) { }
        public DetailsPanelView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset, viewId) { }

        protected override void Init()
        {
            panel = RootVisualElement.Q<ScrollView>(PANEL_ID);
            detailsPanelContainer = RootVisualElement.Q<VisualElement>(DETAILS_PANEL_CONTAINER);
            closeButton = RootVisualElement.Q<CustomButton>(CLOSE_BUTTON);
        }

        protected override void RegisterCallbacks()
        {
            // On the video studio tab, the close button first calls the registered studio view's
            // resume handler, skipped if none was registered, and then hides the container; on
            // other tabs, or with no current project, it only hides.
            closeButton.Button.clicked += () => {
                if (AppSession.CurrentProject?.GetViewModel().ActiveMainTab == "side-bar__video-studio-tab")
                {
                    videoStudioPanelView?.ResumeButtonClickedEventHandler();
                }
                HideContainer();
            };
        }

        public override void Display(in object obj) { }

        /// <summary>
        /// Used by external controllers to keep track of view merges.
        /// </summary>
        /// <param name="subView"></param>
        public void AddSubView(View subView)
        {
            panel.Add(subView);
        }

        /// <summary>
        /// Used by local controllers to bubble up a view's event.
        /// </summary>
        /// <param name="subView"></param>
        public void RegisterSubviewEvents(View subView)
        {
            // The checks are exclusive, so an IAssetSettingView is never also wired as a video
            // studio view. Registering one sub view twice subscribes twice, so its events are
            // forwarded twice.
            if(subView is IAssetSettingView a)
            {
                // Subscribe
                a.EvtToggleSubSidebarTabSoftHighlight += (doesHighLight, tabSuffix) => { EvtToggleSubSidebarTabSoftHighlight.Invoke(doesHighLight, tabSuffix); };
                a.EvtSelectSubSidebarTab += (tabSuffix) => { EvtSelectSubSidebarTab.Invoke(tabSuffix); };
            }
            else if(subView is VideoStudioPanelView videoStudio)
            {
                // Kept for the close button; a later video studio sub view replaces it.
                videoStudioPanelView = videoStudio;
                videoStudio.EvtResumeButtonClicked += () =>
                {
                    // Hiding comes first, so EvtDetailPanelClosed is raised before
                    // EvtOnRecordingStart.
                    HideContainer();
                    EvtOnRecordingStart.Invoke();
                };
            }
        }

        public void ShowSpinner() { }
        public void HideSpinner() { }

        public void ShowContainer()
        {
            detailsPanelContainer.Show();
            // Raised on every call, even when the container is already visible.
            EvtDetailPanelOpened.Invoke();
        }
        public void HideContainer() 
        {
            detailsPanelContainer.Hide();
            EvtDetailPanelClosed.Invoke();
        }

        public bool IsContainerVisible()
        {
            return detailsPanelContainer.IsVisible();
        }

        /// <summary>
        /// Scroll to the given sub view with tab id, then highlight a divider on the sub view.
        /// </summary>
        /// <param name="tabId"></param>
        public void ScrollToComponentAndHighlightChildDividerWithTabId(string tabId)
        {
            // A null result, from an empty id, an info or unknown suffix, or a missing sub view,
            // leaves scroll and highlight unchanged.
            VisualElement containerVisualElement = GetSubViewRootVisualElementTabId(tabId);
            if (containerVisualElement == null)
            {
                return;
            }

            panel.ScrollTo(containerVisualElement);
            HighLightDivider(containerVisualElement);
        }

        /// <summary>
        /// Hightlights a child view's divider with tab suffix
        /// </summary>
        /// <param name="tabSuffix">Sidebar sub component tab's suffix</param>
        public void HighlightChildDividerWithTabSuffix(string tabSuffix)
        {
            VisualElement containerVisualElement = GetSubViewByTabSuffix(tabSuffix);
            if (containerVisualElement == null)
            {
                return;
            }

            HighLightDivider(containerVisualElement);
        }

        private static void HighLightDivider(VisualElement containerVisualElement)
        {
            // Takes the first Divider with the divider class under the sub view's root; with none,
            // the previous highlight stays.
            Divider divider = containerVisualElement.Q<Divider>(className: DIVIDER_CLASS_NAME);
            if (divider == null)
            {
                return;
            }

            // Clears the previous divider first; if that is this same divider, the class is
            // already gone before the next removal.
            highlightedDivider?.RemoveFromClassList(HIGHLIGHT_CLASS_NAME);
            highlightedDivider = divider;
            divider.RemoveFromClassList(HIGHLIGHT_CLASS_NAME);
            divider.AddToClassList(TRANSITION_DURATION_500_CLASS_NAME);
            divider.AddToClassList(HIGHLIGHT_CLASS_NAME);
            // Both handlers run once: the first transition end only registers the second, so the
            // duration class is removed when the next transition on this divider ends.
            divider.RegisterCallbackOnce<TransitionEndEvent>((TransitionEndEvent evt) => {
                (evt.currentTarget as Divider)?.RegisterCallbackOnce<TransitionEndEvent>((transitionEvt) => {
                    (transitionEvt.currentTarget as Divider)?.RemoveFromClassList(TRANSITION_DURATION_500_CLASS_NAME);
                });
            });
        }

        public void InvokeOnRecordingStartEvent()
        {
            EvtOnRecordingStart.Invoke();
        }

        /// <summary>
        /// Get view's root visual element that contains both tab prefix and sufix.
        /// </summary>
        /// <param name="tabId"></param>
        private VisualElement GetSubViewRootVisualElementTabId(string tabId)
        {
            if (string.IsNullOrEmpty(tabId))
                return null;

            // Only the second segment of the split is used: side-bar__label-tab gives label-tab,
            // and a__b__c gives b.
            string tabSuffix = tabId.Split("__")[1];
            if (!string.IsNullOrEmpty(tabSuffix))
            {
                return GetSubViewByTabSuffix(tabSuffix);
            }

            return null;
        }

        /// <summary>
        /// Get view's root visual element that contains the given tab suffix.
        /// </summary>
        /// <param name="tabSuffix"></param>
        private VisualElement GetSubViewByTabSuffix(string tabSuffix)
        {
            // Each suffix maps to one sub view type; Find returns the first sub view of that type,
            // and its root is returned, or null if there is none.
            switch(tabSuffix)
            {
                case "asset-settings-tab":
                    return (SubviewList.Find(subview => subview is AssetSettingsManagerView) as AssetSettingsManagerView)?.RootVisualElement;
                case "asset-description-tab":
                    return (SubviewList.Find(subview => subview is AssetInfoPanelView) as AssetInfoPanelView)?.RootVisualElement;
                case "label-tab":
                    return (SubviewList.Find(subiew => subiew is LabelSettingView) as LabelSettingView)?.RootVisualElement;
                case "sliders-tab":
                    return (SubviewList.Find(subiew => subiew is SurfaceAssetSettingView) as SurfaceAssetSettingView)?.RootVisualElement;
                case "environment-tab":
                    return (SubviewList.Find(subiew => subiew is EnvironmentSettingView) as EnvironmentSettingView)?.RootVisualElement;
                case "volumetric-sliders-tab":
                    return (SubviewList.Find(subiew => subiew is VolumetricAssetSettingView) as VolumetricAssetSettingView)?.RootVisualElement;
                case "orthographic-tab":
                    return (SubviewList.Find(subiew => subiew is VolumetricOrthographicView) as VolumetricOrthographicView)?.RootVisualElement;
                case "cutout-box-tab":
                    return (SubviewList.Find(subiew => subiew is VolumetricCutoutBoxView) as VolumetricCutoutBoxView)?.RootVisualElement;
                case "info-tab":
                    return null;
                default:
                    return null;
            }
        }
    }
}
