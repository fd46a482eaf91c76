/*
 * Drives a sub-sidebar whose layout is swapped for each selected asset type, and sets the spacing
 * of the details panel beside it. A caller passes a layout template and an asset type to
 * RefreshSubSidebarWithUIDocumentTemplate, which replaces the container's contents and sets Mode.
 * The Mode setter runs InitializeTabs, which looks up the tab view and tabs by prefixed element
 * names and forwards each tab's selection as EvtSubTabSelected with that tab's ExtraInfos.
 * SelectTabBySuffix and SoftHighLightTabBySuffix act on the tab fields cached by those lookups.
 * ShowContainer and HideContainer toggle the container and keep the details panel's left padding
 * in step.
 */
using Dravinor.UIComponent;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.Views
{
    /// <summary>
    /// View for handling the sub-sidebar interactions and the details panel, typically located in the Theater scene.
    /// It manages tabbed interfaces and container visibility for a hierarchy of UI elements.
    /// </summary>
    public class SubSidebarView : View
    {
        /// <summary>
        /// Layout the view is configured for. InitializeTabs has branches for Surface, Volumetric
        /// and Video; None and Image fall to its default branch, and
        /// RefreshSubSidebarWithUIDocumentTemplate never assigns Image.
        /// </summary>
        public enum SubSidebarMode
        {
            None, // Not initialized yet
            Surface,
            Volumetric,
            Video,
            Image
        }

        /// <summary>
        /// Element names looked up under RootVisualElement in Init; the show, hide and padding
        /// methods dereference the resulting containers without null checks.
        /// </summary>
        private const string SUB_SIDE_BAR_CONTAINER = "sub-side-bar-container";
        private const string DETAILS_PANEL_CONTAINER = "details-panel-container";

        /// <summary>
        /// Suffixes are appended to one of the asset prefixes below to build element names, for
        /// example "surface-ssb__" plus "tab-view" gives "surface-ssb__tab-view". The public tab
        /// suffixes are also the keys accepted by SelectTabBySuffix and SoftHighLightTabBySuffix.
        /// </summary>
        private const string TAB_VIEW_SUFFIX = "tab-view";
        public const string ASSET_DESCRIPTION_TAB_SUFFIX = "asset-description-tab";
        public const string ASSET_SETTINGS_TAB_SUFFIX = "asset-settings-tab";
        public const string LABEL_TAB_SUFFIX = "label-tab";
        public const string SLIDERS_TAB_SUFFIX = "sliders-tab"; // Used by Surface and Video
        public const string INFO_TAB_SUFFIX = "info-tab";
        public const string ENVIRONMENT_TAB_SUFFIX = "environment-tab"; // Only Surface has the environment-tab

        // Volumetric tab
        public const string VOLUMETRIC_SLIDERS_TAB_SUFFIX = "volumetric-sliders-tab";
        public const string ORTHOGRAPHIC_TAB_SUFFIX = "orthographic-tab";
        public const string CUTOUT_BOX_TAB_SUFFIX = "cutout-box-tab";


        /// <summary>
        /// One prefix per layout, chosen from Mode in InitializeTabs; no prefix is chosen for
        /// Image, so that mode looks nothing up.
        /// </summary>
        private const string SURFACE_ASSET_PREFIX = "surface-ssb__";
        private const string VOLUMETRIC_ASSET_PREFIX = "volumetric-ssb__";
        private const string VIDEO_ASSET_PREFIX = "video-ssb__";
        private const string IMAGE_ASSET_PREFIX = "image-ssb__";

        /// <summary>
        /// Backing field for Mode; it stays None until a template has been loaded for a supported
        /// asset type.
        /// </summary>
        private SubSidebarMode subSidebarMode;
        /// <summary>
        /// Set by the first Display call so that later calls skip the initial hide.
        /// </summary>
        private bool initialHideDone;

        // --- Common Elements ---
        VisualElement subSidebarContainer;
        VisualElement detailPanelsContainer;

        /// <summary>
        /// Tab view of the current layout. SelectTabBySuffix sets its activeTab, so it is only
        /// usable after Mode has been set to a mode that queries it.
        /// </summary>
        TabView subSidebarTabView;

        // --- Common Custom Tabs ---
        CustomTab assetDescriptionTab;
        CustomTab assetSettingsTab;
        CustomTab labelTab;
        /// <summary>
        /// Holds the "sliders-tab" element for Surface and Video but the "volumetric-sliders-tab"
        /// element for Volumetric, so both suffixes map to this one field when selecting and
        /// highlighting.
        /// </summary>
        CustomTab slidersTab;
        CustomTab infoTab;

        // --- Surface Custom Tabs ---
        CustomTab environmentTab;

        // --- Volumetric Custom Tabs ---
        CustomTab orthographicTab;
        CustomTab cutoutBoxTab;


        /// <summary>
        /// Raised with the ExtraInfos dictionary of whichever tab the user selects. Starting from a
        /// no-op delegate lets the handlers invoke it without a null check.
        /// </summary>
        public event Action<Dictionary<string, string>> EvtSubTabSelected = delegate { };
        public SubSidebarMode Mode
        {
            get { return subSidebarMode; }
            // Every assignment re-runs the element lookups, even when the value is unchanged, so
            // the new layout must already be in the tree before this setter runs.
            private set
            {
                subSidebarMode = value;
                InitializeTabs();
            }
        }

        /// <summary>
        /// All three ways of supplying the root are passed unchanged to the base View.
        /// </summary>
        public SubSidebarView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null) : base(uiDocument, rootVisualElementId, viewId) { }
        public SubSidebarView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId) { }
        public SubSidebarView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset, viewId) { }

        /// <summary>
        /// Caches the two containers by name; later methods use them without checking for null.
        /// </summary>
        protected override void Init()
        {
            subSidebarContainer = RootVisualElement.Q<VisualElement>(SUB_SIDE_BAR_CONTAINER);
            detailPanelsContainer = RootVisualElement.Q<VisualElement>(DETAILS_PANEL_CONTAINER);
        }

        /// <summary>
        /// Rebuilds the cached tab references for the current Mode by querying RootVisualElement
        /// for prefix-plus-suffix names, then subscribes a handler to each tab it finds. Q returns
        /// the first matching descendant or null, so a tab missing from the layout stays null and
        /// gets no handler. None and Image reach the default branch and change nothing.
        /// </summary>
        private void InitializeTabs()
        {
            string currentAssetTypePrefix = "";
            switch (Mode)
            {
                case SubSidebarMode.Surface:
                    currentAssetTypePrefix = SURFACE_ASSET_PREFIX;
                    // For Surface this looks for "surface-ssb__tab-view"; the same prefix builds
                    // every tab name in this branch.
                    subSidebarTabView = RootVisualElement.Q<TabView>($"{currentAssetTypePrefix}{TAB_VIEW_SUFFIX}");
                    assetDescriptionTab = RootVisualElement.Q<CustomTab>($"{currentAssetTypePrefix}{ASSET_DESCRIPTION_TAB_SUFFIX}");
                    assetSettingsTab = RootVisualElement.Q<CustomTab>($"{currentAssetTypePrefix}{ASSET_SETTINGS_TAB_SUFFIX}");
                    labelTab = RootVisualElement.Q<CustomTab>($"{currentAssetTypePrefix}{LABEL_TAB_SUFFIX}");
                    slidersTab = RootVisualElement.Q<CustomTab>($"{currentAssetTypePrefix}{SLIDERS_TAB_SUFFIX}");
                    infoTab = RootVisualElement.Q<CustomTab>($"{currentAssetTypePrefix}{INFO_TAB_SUFFIX}");
                    environmentTab = RootVisualElement.Q<CustomTab>($"{currentAssetTypePrefix}{ENVIRONMENT_TAB_SUFFIX}");

                    if (assetDescriptionTab != null)
                    {
                        // The cast holds because the handler is attached to a CustomTab, so the
                        // tab passed to selected is that same object. The handler forwards that
                        // tab's ExtraInfos to EvtSubTabSelected.
                        assetDescriptionTab.selected += (tab) =>
                        {
                            CustomTab customTab = (CustomTab)tab;
                            EvtSubTabSelected(customTab.ExtraInfos);
                        };
                    }

                    if (assetSettingsTab != null)
                    {
                        assetSettingsTab.selected += (tab) =>
                        {
                            CustomTab customTab = (CustomTab)tab;
                            EvtSubTabSelected(customTab.ExtraInfos);
                        };
                    }

                    if (labelTab != null)
                    {
                        labelTab.selected += (tab) =>
                        {
                            CustomTab customTab = (CustomTab)tab;
                            EvtSubTabSelected(customTab.ExtraInfos);
                        };
                    }

                    if (slidersTab != null)
                    {
                        slidersTab.selected += (tab) =>
                        {
                            CustomTab customTab = (CustomTab)tab;
                            EvtSubTabSelected(customTab.ExtraInfos);
                        };
                    }

                    if (infoTab != null)
                    {
                        infoTab.selected += (tab) =>
                        {
                            CustomTab customTab = (CustomTab)tab;
                            EvtSubTabSelected(customTab.ExtraInfos);
                        };
                    }

                    if (environmentTab != null)
                    {
                        environmentTab.selected += (tab) =>
                        {
                            CustomTab customTab = (CustomTab)tab;
                            EvtSubTabSelected(customTab.ExtraInfos);
                        };
                    }

                    break;
                case SubSidebarMode.Volumetric:
                    currentAssetTypePrefix = VOLUMETRIC_ASSET_PREFIX;
                    subSidebarTabView = RootVisualElement.Q<TabView>($"{currentAssetTypePrefix}{TAB_VIEW_SUFFIX}");
                    assetDescriptionTab = RootVisualElement.Q<CustomTab>($"{currentAssetTypePrefix}{ASSET_DESCRIPTION_TAB_SUFFIX}");
                    assetSettingsTab = RootVisualElement.Q<CustomTab>($"{currentAssetTypePrefix}{ASSET_SETTINGS_TAB_SUFFIX}");
                    labelTab = RootVisualElement.Q<CustomTab>($"{currentAssetTypePrefix}{LABEL_TAB_SUFFIX}");
                    // Volumetric uses its own sliders suffix but stores the result in the shared
                    // slidersTab field.
                    slidersTab = RootVisualElement.Q<CustomTab>($"{currentAssetTypePrefix}{VOLUMETRIC_SLIDERS_TAB_SUFFIX}");
                    infoTab = RootVisualElement.Q<CustomTab>($"{currentAssetTypePrefix}{INFO_TAB_SUFFIX}");
                    // The orthographic and cutout-box tabs are queried only in this branch.
                    orthographicTab = RootVisualElement.Q<CustomTab>($"{currentAssetTypePrefix}{ORTHOGRAPHIC_TAB_SUFFIX}");
                    cutoutBoxTab = RootVisualElement.Q<CustomTab>($"{currentAssetTypePrefix}{CUTOUT_BOX_TAB_SUFFIX}");

                    if (assetDescriptionTab != null)
                    {
                        assetDescriptionTab.selected += (tab) =>
                        {
                            CustomTab customTab = (CustomTab)tab;
                            EvtSubTabSelected(customTab.ExtraInfos);
                        };
                    }

                    if (assetSettingsTab != null)
                    {
                        assetSettingsTab.selected += (tab) =>
                        {
                            CustomTab customTab = (CustomTab)tab;
                            EvtSubTabSelected(customTab.ExtraInfos);
                        };
                    }

                    if (labelTab != null)
                    {
                        labelTab.selected += (tab) =>
                        {
                            CustomTab customTab = (CustomTab)tab;
                            EvtSubTabSelected(customTab.ExtraInfos);
                        };
                    }

                    if (slidersTab != null)
                    {
                        slidersTab.selected += (tab) =>
                        {
                            CustomTab customTab = (CustomTab)tab;
                            EvtSubTabSelected(customTab.ExtraInfos);
                        };
                    }

                    if (infoTab != null)
                    {
                        infoTab.selected += (tab) =>
                        {
                            CustomTab customTab = (CustomTab)tab;
                            EvtSubTabSelected(customTab.ExtraInfos);
                        };
                    }

                    if (orthographicTab != null)
                    {
                        orthographicTab.selected += (tab) =>
                        {
                            CustomTab customTab = (CustomTab)tab;
                            EvtSubTabSelected(customTab.ExtraInfos);
                        };
                    }

                    if (cutoutBoxTab != null)
                    {
                        cutoutBoxTab.selected += (tab) =>
                        {
                            CustomTab customTab = (CustomTab)tab;
                            EvtSubTabSelected(customTab.ExtraInfos);
                        };
                    }
                    break;
                // Video queries only the five common tabs; this branch does not assign the
                // environment, orthographic and cutout-box fields.
                case SubSidebarMode.Video:
                    currentAssetTypePrefix = VIDEO_ASSET_PREFIX;
                    subSidebarTabView = RootVisualElement.Q<TabView>($"{currentAssetTypePrefix}{TAB_VIEW_SUFFIX}");
                    assetDescriptionTab = RootVisualElement.Q<CustomTab>($"{currentAssetTypePrefix}{ASSET_DESCRIPTION_TAB_SUFFIX}");
                    assetSettingsTab = RootVisualElement.Q<CustomTab>($"{currentAssetTypePrefix}{ASSET_SETTINGS_TAB_SUFFIX}");
                    labelTab = RootVisualElement.Q<CustomTab>($"{currentAssetTypePrefix}{LABEL_TAB_SUFFIX}");
                    slidersTab = RootVisualElement.Q<CustomTab>($"{currentAssetTypePrefix}{SLIDERS_TAB_SUFFIX}");
                    infoTab = RootVisualElement.Q<CustomTab>($"{currentAssetTypePrefix}{INFO_TAB_SUFFIX}");

                    if (assetDescriptionTab != null)
                    {
                        assetDescriptionTab.selected += (tab) =>
                        {
                            CustomTab customTab = (CustomTab)tab;
                            EvtSubTabSelected(customTab.ExtraInfos);
                        };
                    }

                    if (assetSettingsTab != null)
                    {
                        assetSettingsTab.selected += (tab) =>
                        {
                            CustomTab customTab = (CustomTab)tab;
                            EvtSubTabSelected(customTab.ExtraInfos);
                        };
                    }

                    if (labelTab != null)
                    {
                        labelTab.selected += (tab) =>
                        {
                            CustomTab customTab = (CustomTab)tab;
                            EvtSubTabSelected(customTab.ExtraInfos);
                        };
                    }

                    if (slidersTab != null)
                    {
                        slidersTab.selected += (tab) =>
                        {
                            CustomTab customTab = (CustomTab)tab;
                            EvtSubTabSelected(customTab.ExtraInfos);
                        };
                    }
                    
                    if (infoTab != null)
                    {
                        infoTab.selected += (tab) =>
                        {
                            CustomTab customTab = (CustomTab)tab;
                            EvtSubTabSelected(customTab.ExtraInfos);
                        };
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Registers nothing here; tab callbacks are attached in InitializeTabs each time Mode is
        /// set.
        /// </summary>
        protected override void RegisterCallbacks() { }

        /// <summary>
        /// Hides the sub-sidebar when the view is displayed
        /// </summary>
        /// <param name="obj"></param>
        public override void Display(in object obj)
        {
            // The sub-sidebar stays hidden until something shows it explicitly; only the first
            // display hides it, so a later refresh leaves a shown sub-sidebar open.
            if (initialHideDone) return;
            initialHideDone = true;
            subSidebarContainer.Hide(); // Initially hide the subSidebar
        }

        #region ===== Public Methods =====

        /// <summary>
        /// Update the UI by laoding different Sub-sidebar layout acorrding to different selected asset type
        /// </summary>
        /// <param name="template"> UIDoc of Sub-sidebar layout </param>
        /// <param name="assetType"> Type of the selected asset </param>
        public void RefreshSubSidebarWithUIDocumentTemplate(UIDocument template, Data.AssetType assetType)
        {
            // Removing the previous layout first keeps the next name lookups from finding tabs
            // left over from an older template.
            subSidebarContainer.Clear();

            // The template must be in the tree before Mode is assigned, because the Mode setter
            // queries RootVisualElement for the new tabs.
            subSidebarContainer.Add(template.visualTreeAsset.Instantiate());

            // Multimedia maps to Video. None and any other type only log an error, leaving Mode
            // and the cached tabs as they were while the new template stays in the container.
            switch (assetType)
            {
                case Data.AssetType.Surface:
                    Mode = SubSidebarMode.Surface;
                    break;
                case Data.AssetType.Volumetric:
                    Mode = SubSidebarMode.Volumetric;
                    break;
                case Data.AssetType.Multimedia:
                    Mode = SubSidebarMode.Video;
                    break;
                case Data.AssetType.None:
                    Logger.LogError("Asset type not supported!");
                    break;
                default:
                    Logger.LogError("Asset type not supported!");
                    break;
            }
        }

        /// <summary>
        /// Update spacing between Sub-sidebar and Details-panel
        /// </summary>
        public void UpdateDetailPanelContainerPadding(bool existSubSidebar)
        {
            // The left padding is 16 while the sub-sidebar is shown and 48 otherwise.
            if (existSubSidebar)
            {
                detailPanelsContainer.style.paddingLeft = 16f;
            }
            else
            {
                // Restore to default
                detailPanelsContainer.style.paddingLeft = 48f;
            }
        }
        /// <summary>
        /// Showing and hiding go through this pair so that container visibility and the details
        /// panel's padding change together.
        /// </summary>
        public void ShowContainer()
        {
            subSidebarContainer.Show();

            // The details panel sits beside the sub-sidebar while it is shown.
            UpdateDetailPanelContainerPadding(true);
        }

        public void HideContainer()
        {
            subSidebarContainer.Hide();

            UpdateDetailPanelContainerPadding(false);
        }

        public bool IsContainerVisible() => subSidebarContainer.IsVisible();

        /// <summary>
        /// Makes the matching cached tab active in the current tab view; null, empty or unknown
        /// suffixes do nothing. Both sliders suffixes select slidersTab. The tab view must have
        /// been found by an earlier Mode assignment.
        /// </summary>
        public void SelectTabBySuffix(string tabSuffix)
        {
            if (string.IsNullOrEmpty(tabSuffix))
            {
                return;
            }
            switch (tabSuffix)
            {
                case ASSET_DESCRIPTION_TAB_SUFFIX:
                    subSidebarTabView.activeTab = assetDescriptionTab;
                    break;
                case ASSET_SETTINGS_TAB_SUFFIX:
                    subSidebarTabView.activeTab = assetSettingsTab;
                    break;
                case LABEL_TAB_SUFFIX:
                    subSidebarTabView.activeTab = labelTab;
                    break;
                case SLIDERS_TAB_SUFFIX:
                    subSidebarTabView.activeTab = slidersTab;
                    break;
                case INFO_TAB_SUFFIX:
                    subSidebarTabView.activeTab = infoTab;
                    break;
                case ENVIRONMENT_TAB_SUFFIX:
                    subSidebarTabView.activeTab = environmentTab;
                    break;
                case VOLUMETRIC_SLIDERS_TAB_SUFFIX:
                    subSidebarTabView.activeTab = slidersTab;
                    break;
                case ORTHOGRAPHIC_TAB_SUFFIX:
                    subSidebarTabView.activeTab = orthographicTab;
                    break;
                case CUTOUT_BOX_TAB_SUFFIX:
                    subSidebarTabView.activeTab = cutoutBoxTab;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Turns the soft highlight of the matching tab on or off, using the same suffix mapping as
        /// SelectTabBySuffix. The null-conditional calls skip tab fields that are null.
        /// </summary>
        public void SoftHighLightTabBySuffix(bool doesHighLight, string tabSuffix)
        {
            if (string.IsNullOrEmpty(tabSuffix))
            {
                return;
            }

            switch (tabSuffix)
            {
                case ASSET_DESCRIPTION_TAB_SUFFIX:
                    assetDescriptionTab?.Highlight(doesHighLight);
                    break;
                case ASSET_SETTINGS_TAB_SUFFIX:
                    assetSettingsTab?.Highlight(doesHighLight);
                    break;
                case LABEL_TAB_SUFFIX:
                    labelTab?.Highlight(doesHighLight);
                    break;
                case SLIDERS_TAB_SUFFIX:
                    slidersTab?.Highlight(doesHighLight);
                    break;
                case INFO_TAB_SUFFIX:
                    infoTab?.Highlight(doesHighLight);
                    break;
                case ENVIRONMENT_TAB_SUFFIX:
                    environmentTab?.Highlight(doesHighLight);
                    break;
                case VOLUMETRIC_SLIDERS_TAB_SUFFIX:
                    slidersTab?.Highlight(doesHighLight);
                    break;
                case ORTHOGRAPHIC_TAB_SUFFIX:
                    orthographicTab?.Highlight(doesHighLight);
                    break;
                case CUTOUT_BOX_TAB_SUFFIX:
                    cutoutBoxTab?.Highlight(doesHighLight);
                    break;
                default:
                    break;
            }
        }
        #endregion
    }
}
