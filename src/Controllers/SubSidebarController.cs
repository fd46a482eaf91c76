/*
 * Swaps the sub-sidebar's content to the UI document that matches the type of the active asset.
 * Each time the project's active asset changes, Surface, Volumetric and Multimedia assets get
 * their own document, and any other type throws. The container's show and hide state is passed
 * straight through to the view.
 */
#nullable enable
using Dravinor.Base;
using Dravinor.ViewModels;
using Dravinor.Views;
using UnityEngine.UIElements;
using System;
using Dravinor.Data;


namespace Dravinor.Controllers
{
    public class SubSidebarController : Controller<SubSidebarView>
    {
        const string SURFACE_ASSET_SUB_SIDEBAR_COMPONENT_NAME = "SurfaceAssetSubSidebarComponentUIDocument-container";
        const string VOLUMETRIC_ASSET_SUB_SIDEBAR_COMPONENT_NAME = "VolumetricAssetSubSidebarComponentUIDocument-container";
        const string VIDEO_ASSET_SUB_SIDEBAR_COMPONENT_NAME = "VideoAssetSubSidebarComponentUIDocument-container";
        const string IMAGE_ASSET_SUB_SIDEBAR_COMPONENT_NAME = "ImageAssetSubSidebarComponentUIDocument-container";
        ProjectViewModel projectViewModel;

        UIDocument surfaceAssetSubSidebarUIDocument;
        UIDocument volumetricAssetSubSidebarUIDocument;
        UIDocument videoAssetSubSidebarUIDocument;
        UIDocument imageAssetSubSidebarUIDocument;

        /// <summary>
        /// Last active asset seen by UpdateOnChange, used to refresh only when the selection
        /// changes.
        /// </summary>
        string currentActiveAssetTab;
        AssetViewModel currentAssetViewModel;

        protected override void Init()
        {
            projectViewModel = GetSubscribed<ProjectViewModel>();

            TryGetUIDocumentByName(SURFACE_ASSET_SUB_SIDEBAR_COMPONENT_NAME, out surfaceAssetSubSidebarUIDocument);
            TryGetUIDocumentByName(VOLUMETRIC_ASSET_SUB_SIDEBAR_COMPONENT_NAME, out volumetricAssetSubSidebarUIDocument);
            TryGetUIDocumentByName(VIDEO_ASSET_SUB_SIDEBAR_COMPONENT_NAME, out videoAssetSubSidebarUIDocument);
            // The image document is looked up, but no asset type in UpdateOnChange selects it.
            TryGetUIDocumentByName(IMAGE_ASSET_SUB_SIDEBAR_COMPONENT_NAME, out imageAssetSubSidebarUIDocument);
        }

        protected override void UpdateOnChange()
        {
            if (currentAssetViewModel != projectViewModel.ActiveAssetViewModel)
            {
                currentAssetViewModel = projectViewModel.ActiveAssetViewModel;
                // A null active asset is cached but leaves the sub-sidebar showing its previous
                // content.
                if (currentAssetViewModel != null)
                {
                    switch (currentAssetViewModel.Type)
                    {
                        case AssetType.Surface:
                            View.RefreshSubSidebarWithUIDocumentTemplate(surfaceAssetSubSidebarUIDocument, currentAssetViewModel.Type);
                            break;
                        case AssetType.Volumetric:
                            View.RefreshSubSidebarWithUIDocumentTemplate(volumetricAssetSubSidebarUIDocument, currentAssetViewModel.Type);
                            break;
                        // Multimedia assets use the video sub-sidebar document.
                        case AssetType.Multimedia:
                            View.RefreshSubSidebarWithUIDocumentTemplate(videoAssetSubSidebarUIDocument, currentAssetViewModel.Type);
                            break;
                        default:
                            // Any other type, including Image, throws NotImplementedException
                            // during the update.
                            throw new NotImplementedException();
                    }
                }
            }
        }

        protected override void RegisterModels() { }

        protected override SubSidebarView InstantiateView() => new(primaryUIDocument);

        protected override void RegisterViewEvents() { }

        public void ShowContainer() => View.ShowContainer();

        public void HideContainer() => View.HideContainer();

        public bool IsContainerVisible() => View.IsContainerVisible();
    }
}
