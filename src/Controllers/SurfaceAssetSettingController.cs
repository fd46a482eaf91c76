/*
 * Edits the brightness, metallic, smoothness and colour of a surface asset through its active
 * setting view model. When the active setting changes, or once after the asset first loads, it
 * subscribes to the new setting. Then, for meshes with submeshes, it rebuilds one child controller
 * per submesh and applies the edited setting to the asset. Each view edit is written both into the
 * setting, where it persists, and onto the asset, where it shows at once.
 */
#nullable enable
using Dravinor.Base;
using Dravinor.Models;
using Dravinor.ViewModels;
using Dravinor.Views;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.Controllers
{
    public sealed class SurfaceAssetSettingController : Controller<SurfaceAssetSettingView>
    {
        const string SURFACE_SUB_ASSET_SETTING_UI_DOCUMENT_NAME = "SurfaceSubAssetSettingUIDocument-container";

        SurfaceAssetSettingViewModel currentSurfaceAssetSettingViewModel;
        SurfaceAssetViewModel SurfaceAssetViewModel { get; set; }

        // These two updates are used to avoid setting the surface asset properties multiple times during the loading stage.
        UIDocument surfaceSubAssetSettingUIDocument;
        /// <summary>
        /// Set once when the asset is first seen loaded, so the load-time refresh does not repeat.
        /// </summary>
        bool isInitizedOnAssetLoad = false;

        protected override void Init()
        {
            SurfaceAssetViewModel = GetSubscribed<SurfaceAssetViewModel>();
            TryGetUIDocumentByName(SURFACE_SUB_ASSET_SETTING_UI_DOCUMENT_NAME, out surfaceSubAssetSettingUIDocument);
        }

        protected override void UpdateOnChange()
        {
            // A setting swap takes precedence; the one-time load refresh runs only on an update
            // where the setting is unchanged.
            if (currentSurfaceAssetSettingViewModel != SurfaceAssetViewModel.ActiveAssetSettingViewModel)
            {
                RefreshCurrentAssetSetting();
            }
            else if (!isInitizedOnAssetLoad && SurfaceAssetViewModel.IsLoaded)
            {
                isInitizedOnAssetLoad = true;
                RefreshCurrentAssetSetting();
            }
        }

        /// <summary>
        /// RegisterModels must run first, because it replaces currentSurfaceAssetSettingViewModel,
        /// which the child rebuild and the final apply both read. If the active setting is not a
        /// SurfaceAssetSettingViewModel, that field becomes null.
        /// </summary>
        public void RefreshCurrentAssetSetting()
        {
            RegisterModels();
            if (SurfaceAssetViewModel.HasSubmeshes())
            {
                RefreshSubControllers();
            }
            SurfaceAssetViewModel.SetPropertiesWithAssetSetting(currentSurfaceAssetSettingViewModel.EditedAssetSetting);
        }

        /// <summary>
        /// Existing children are destroyed first, so a refresh never leaves two controllers for the
        /// same submesh.
        /// </summary>
        void RefreshSubControllers()
        {
            DestroySubcontrollers<SurfaceSubAssetSettingController>();
            SurfaceAssetSettingModel assetSetting = (SurfaceAssetSettingModel)currentSurfaceAssetSettingViewModel.EditedAssetSetting;

            // For assets that do not have any child settings yet.
            if (!assetSetting.HasChildAssetSetting())
            {
                // One child setting is created per mesh renderer key, named after that mesh, and
                // added to the parent before its controller is made, so the parent now holds saved
                // child settings for the next refresh.
                foreach (string childMeshName in SurfaceAssetViewModel.MeshRenderers.Keys)
                {
                    SurfaceAssetSettingModel childAssetSettingModel = new(null!, null!, childMeshName, null!, null!, null!);
                    assetSetting.AddChildAssetSetting(childAssetSettingModel);
                    Create<SurfaceSubAssetSettingController>(this, surfaceSubAssetSettingUIDocument, childAssetSettingModel.GetViewModel());
                }
            }
            else // For assets that already have child settings previously saved.
            {
                foreach (SurfaceAssetSettingModel childAssetSettingModel in assetSetting.ChildAssetSettingList)
                {
                    Create<SurfaceSubAssetSettingController>(this, surfaceSubAssetSettingUIDocument, childAssetSettingModel.GetViewModel());
                }
            }
        }

        /// <summary>
        /// The old setting is unsubscribed before the field is replaced, so updates come only from
        /// the current one.
        /// </summary>
        protected override void RegisterModels()
        {
            UnsubscribeTo(currentSurfaceAssetSettingViewModel);
            currentSurfaceAssetSettingViewModel = SurfaceAssetViewModel.ActiveAssetSettingViewModel as SurfaceAssetSettingViewModel;
            SubscribeTo(currentSurfaceAssetSettingViewModel);
        }

        protected override SurfaceAssetSettingView InstantiateView() =>
            new(primaryUIDocument.visualTreeAsset.Instantiate(), /*containerName=*/null);

        protected override void RegisterViewEvents()
        {
            View.EvtBrightnessUpdated += OnBrightnessChange;
            View.EvtMetallicUpdated += OnMetallicChanged;
            View.EvtSmoothnessUpdated += OnSmoothnessChanged;
            View.EvtColorUpdated += OnColorChanged;
            View.EvtChildColorUpdated += OnChildColorChanged;
        }

        /// <summary>
        /// Each handler below first writes the value into the setting and then applies it to the
        /// asset; the same pattern holds for metallic, smoothness and colour.
        /// </summary>
        void OnBrightnessChange(float brightness)
        {
            currentSurfaceAssetSettingViewModel.OverrideBrightness(brightness);
            SurfaceAssetViewModel.SetBrightness(brightness);
        }

        void OnMetallicChanged(float metallic)
        {
            currentSurfaceAssetSettingViewModel.OverrideMetalic(metallic);
            SurfaceAssetViewModel.SetMetallic(metallic);
        }

        void OnSmoothnessChanged(float smoothness)
        {
            currentSurfaceAssetSettingViewModel.OverrideSmoothness(smoothness);
            SurfaceAssetViewModel.SetSmoothness(smoothness);
        }

        void OnColorChanged(Color value)
        {
            currentSurfaceAssetSettingViewModel.OverrideColor(value);
            SurfaceAssetViewModel.SetColor(value);
        }

        /// <summary>
        /// The child colour is keyed by submesh name, both in the setting and on the asset.
        /// </summary>
        void OnChildColorChanged(Color value, string subAssetName)
        {
            currentSurfaceAssetSettingViewModel.OverrideChildColor(value, subAssetName);
            SurfaceAssetViewModel.SetChildColor(value, subAssetName);
        }
    }
}
