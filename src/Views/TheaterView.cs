/*
 * Hosts the theater screen and wires its child views together, so they react to one another
 * without holding direct references. RegisterSubviewEvents stores each recognised child by its
 * type and hooks its events. Sidebar events are re-raised as this view's own, while details-panel
 * and sub-sidebar events call methods on the stored sidebar, sub-sidebar and details panel.
 * Handlers read the stored fields only when they fire, so every view they touch must be registered
 * before those events are raised. A mouse-up anywhere under the root stops camera movement in
 * every splitscreen of the current project.
 */
using Dravinor.UIComponent;
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.Views
{
    public class TheaterView : View, ICompositeView
    {
        public event Action EvtOpenGallery = delegate { };
        public event Action EvtDownloadComplete = delegate { };
        public event Action EvtHideSidebarContainer = delegate { };
        public event Action<string, bool> EvtSetAssetVisibility = delegate { };

        private const string RADIAL_PROGRESS = "radial-progress";
        private const string DOWNLOAD_PROGRESS_SIZE = "download-progress-size";
        private const string DOWNLOAD_TOTAL_SIZE = "download-total-size";
        private const string WEBGL_DOWNLOAD_PROJECT = "webgl-download-project";
        private const string SIDE_BAR_CONTAINER = "side-bar-container";

        /// <summary>
        /// Set by RegisterSubviewEvents. The handlers below read these fields when they run, not
        /// when they are attached.
        /// </summary>
        private SidebarView sidebarView;
        private VisualElement webGLDownloadProject;
        public VisualElement sidebarContainer;
        private RadialProgress radialProgress;
        private Label radialProgressLabel;
        private CustomLabel progressCompletionSize;
        private CustomLabel progressTotalSize;
        private SubSidebarView subSidebarView;
        private DetailsPanelView detailsPanelView;
        private SplitscreenPanelView splitscreenPanelView;

        public TheaterView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null) : base(uiDocument, rootVisualElementId, viewId) { }
        public TheaterView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId) { }
        public TheaterView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset, viewId) { }

        protected override void Init() { }

        public override void Display(in object obj) { }

        /// <summary>
        /// This adds nothing to the tree. Children are wired only through RegisterSubviewEvents.
        /// </summary>
        public void AddSubView(View subView) {}

        /// <summary>
        /// The type checks run in order and each match returns. A view of any other type is
        /// ignored. Registering a second view of the same type replaces the stored field, but the
        /// handlers on the first view stay attached.
        /// </summary>
        public void RegisterSubviewEvents(View subView)
        {
            if (subView is SidebarView newSidebarView)
            {
                sidebarView = newSidebarView;

                // Sidebar events are forwarded outward, so the owner only needs to subscribe to
                // this view.
                newSidebarView.EvtGoBackToGalleryButtonClicked += () => EvtOpenGallery?.Invoke();
                newSidebarView.EvtSetAssetVisibility += (assetId, isVisible) => EvtSetAssetVisibility?.Invoke(assetId, isVisible);
                return;
            }

            if (subView is SubSidebarView newSubSidebarView)
            {
                subSidebarView = newSubSidebarView;

                newSubSidebarView.EvtSubTabSelected += extraInfo =>
                {
                    // The component id comes from the "Name" entry, and nothing happens without
                    // it. detailsPanelView must already be registered, or this throws.
                    if (extraInfo.TryGetValue("Name", out string selectedTabContainerComponentId))
                        detailsPanelView.ScrollToComponentAndHighlightChildDividerWithTabId(selectedTabContainerComponentId);
                };
                return;
            }

            if (subView is DetailsPanelView newDetailsPanelView)
            {
                detailsPanelView = newDetailsPanelView;

                // Closing the details panel hides the sub-sidebar, and opening it collapses the
                // sidebar.
                detailsPanelView.EvtDetailPanelClosed += () => subSidebarView.HideContainer();
                detailsPanelView.EvtDetailPanelOpened += () => sidebarView.Collapse();
                detailsPanelView.EvtToggleSubSidebarTabSoftHighlight += (doesHighLight, tabSufix) => subSidebarView.SoftHighLightTabBySuffix(doesHighLight, tabSufix);
                // One suffix drives both the sub-sidebar's selected tab and the details panel's
                // own divider highlight, so the two stay in step.
                detailsPanelView.EvtSelectSubSidebarTab += (tabSuffix) =>
                {
                    subSidebarView.SelectTabBySuffix(tabSuffix);
                    detailsPanelView.HighlightChildDividerWithTabSuffix(tabSuffix);
                };
                // When recording starts, the sidebar collapses and the video studio tab shows its
                // recording effect.
                detailsPanelView.EvtOnRecordingStart += () =>
                {
                    sidebarView.Collapse();
                    sidebarView.EnableVideoStudioTabRecordingEffect(true);
                };
                return;
            }

            if (subView is SplitscreenPanelView newSplitscreenPanelView)
            {
                splitscreenPanelView = newSplitscreenPanelView;
                return;
            }
        }

        protected override void RegisterCallbacks()
        {
            // NoTrickleDown runs this after child elements have seen the event. Releasing the
            // mouse anywhere in the view disables camera movement on each splitscreen view model,
            // and this relies on AppSession.CurrentProject being set.
            RootVisualElement.RegisterCallback<MouseUpEvent>(evt =>
            {
                var splitscreenSettings = AppSession.CurrentProject.GetViewModel().ActiveProjectSettingViewModel.EditedProjectSetting.SplitscreenSettings;
                splitscreenSettings.ForEach(splitscreenSetting => splitscreenSetting.GetViewModel().DisableCameraMovement());
            }, TrickleDown.NoTrickleDown);
        }
    }
}
