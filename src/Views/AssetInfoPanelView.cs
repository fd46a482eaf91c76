/*
 * Shows one asset's name, type icon, icon tint and thumbnail, and shows the capture button only
 * when the asset's workspace role is "admin" or "owner". Init looks up the named child elements,
 * and RegisterCallbacks and Display work on those fields afterwards. Pointer over and out on the
 * root drive IsHovered, which raises a soft-highlight event only when the hover state changes. A
 * pointer press on any element that is under the root when callbacks are registered raises a
 * select event for "asset-description-tab". A capture click raises its event and then shows a
 * fixed two-second loading state on the button.
 */
using System.Collections;
using Dravinor.Data;
using Dravinor.Models;
using Dravinor.Tasks;
using Dravinor.UIComponent;
using Dravinor.ViewModels;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.Views
{
    public class AssetInfoPanelView : View, IAssetSettingView
    {
        /// <summary>
        /// Surface icons are picked by subtype in SetupAssetNameLabel: photogrammetry uses this
        /// path, sculpted and segmented use the next two.
        /// </summary>
        private const string SURFACE_ASSET_ICON_PATH = "UI/Icons/Shapes/asset_heart";
        private const string SCULPTED_ICON_PATH = "UI/Icons/Shapes/sculpted";
        private const string SEGMENTED_ICON_PATH = "UI/Icons/Shapes/segmented";

        private const string VOLUMETRIC_ASSET_ICON_PATH = "UI/Icons/Shapes/cube";

        private const string VIDEO_ASSET_ICON_PATH = "UI/Icons/Shapes/asset_video";
        private const string IMAGE_ASSET_ICON_PATH = "UI/Icons/Shapes/asset_image";

        /// <summary>
        /// Icon for assets whose type is None.
        /// </summary>
        private const string UNKNOWN_ASSET_ICON_PATH = "UI/Icons/Shapes/question_mark";

        /// <summary>
        /// Prefix for the names of the capture button, name label and description elements, e.g.
        /// "asset-info-panel__capture-btn"; the thumbnail name does not use it.
        /// </summary>
        private const string ASSET_INFO_PANEL_NAME = "asset-info-panel";
        
        private const string CAPTURE_THUMBNAIL_BTN = ASSET_INFO_PANEL_NAME + "__capture-btn";
        private CustomButton captureAssetBtn;
        
        private const string ASSET_NAME_LABEL = ASSET_INFO_PANEL_NAME + "__asset-name-label";
        private CustomLabel assetNameLabel;

        private const string DESCRIPTION_CONTAINER = ASSET_INFO_PANEL_NAME + "__description-container";
        private VisualElement descriptionContainer;

        private const string DESCRIPTION_TEXT = ASSET_INFO_PANEL_NAME + "__description-text";
        private InputField descriptionText;

        private const string ASSET_THUMBNAIL = "asset-thumbnail";
        private VisualElement assetThumbnail;

        private bool isHovered;

        /// <summary>
        /// The setter returns early when the value is unchanged, so repeated over or out events
        /// with the same value raise the highlight event once per transition.
        /// </summary>
        private bool IsHovered
        {
            get => isHovered;
            set
            {
                if(isHovered == value)
                    return;
                
                isHovered = value;
                EvtToggleSubSidebarTabSoftHighlight.Invoke(isHovered, "asset-description-tab");
            }
        }
        
        public AssetInfoPanelView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId)
        {
            
        }

        /// <summary>
        /// Each lookup is by element name under RootVisualElement; the other methods use these
        /// fields without null checks.
        /// </summary>
        protected override void Init()
        {
            assetNameLabel = RootVisualElement.Q<CustomLabel>(name: ASSET_NAME_LABEL);
            descriptionContainer = RootVisualElement.Q<VisualElement>(name: DESCRIPTION_CONTAINER);
            descriptionText = RootVisualElement.Q<InputField>(name: DESCRIPTION_TEXT);
            
            captureAssetBtn = RootVisualElement.Q<CustomButton>(CAPTURE_THUMBNAIL_BTN);
            captureAssetBtn.EnableTooltip();

            assetThumbnail = RootVisualElement.Q<VisualElement>(ASSET_THUMBNAIL);
        }

        protected override void RegisterCallbacks()
        {
            RootVisualElement.RegisterCallback<PointerOverEvent>(_ => IsHovered = true);
            RootVisualElement.RegisterCallback<PointerOutEvent>(_ => IsHovered = false);
            
            // The query runs once, so only elements present at this point get the press handler
            // that selects the description tab.
            RootVisualElement.Query<VisualElement>().ForEach(element =>
            {
                element.RegisterCallback<PointerDownEvent>(_ =>
                {
                    EvtSelectSubSidebarTab.Invoke("asset-description-tab");
                });
            });

            // The loading state is timed, not tied to when the capture finishes.
            captureAssetBtn.Button.clicked += () =>
            {
                EvtCaptureAssetThumbnail?.Invoke();
                ShowLoadingCaptureAsset().StartAsCoroutine();
            };
        }

        /// <summary>
        /// Coroutine that sets Loading, waits two seconds of Unity's scaled time, then clears it.
        /// </summary>
        private IEnumerator ShowLoadingCaptureAsset()
        {
            captureAssetBtn.Loading = true;
            yield return new WaitForSeconds(2);
            captureAssetBtn.Loading = false;
        }

        /// <summary>
        /// Each event starts with a no-op handler, so Invoke can be called without a null check.
        /// </summary>
        public event System.Action<bool, string> EvtToggleSubSidebarTabSoftHighlight = (_, _) => { };
        
        public event System.Action<string> EvtSelectSubSidebarTab = _ => { };
        public event System.Action EvtCaptureAssetThumbnail = () => { };

        /// <summary>
        /// Anything that is not an AssetViewModel is ignored. The role test is an exact,
        /// case-sensitive string match, so a role like "editor" hides the capture button.
        /// </summary>
        public override void Display(in object obj)
        {
           
            if (obj is AssetViewModel assetViewModel)
            {  
                var workspaceRole = assetViewModel.AssetModel.Project.Workspace.Role;
                captureAssetBtn.SetVisible(workspaceRole is "admin" or "owner");

                SetupAssetNameLabel(assetViewModel);
                // The thumbnail texture is loaded again on every Display call.
                assetThumbnail.style.backgroundImage = assetViewModel.AssetModel.ThumbnailFile.Load<Texture2D>();
            }
        }

        /// <summary>
        /// Chooses the tint from the asset type and the icon from the type plus, for Surface and
        /// Multimedia, the subtype read after casting the view model to the matching subclass. An
        /// AssetType outside the four listed values throws ArgumentOutOfRangeException in both
        /// switches.
        /// </summary>
        private void SetupAssetNameLabel(AssetViewModel assetViewModel)
        {
            // None shares the green tint with Volumetric.
            var assetColor = assetViewModel.Type switch
            {   
                AssetType.Volumetric => CustomTab.GreenTintColor,
                AssetType.Surface => CustomTab.PurpleTintColor,
                AssetType.Multimedia => CustomTab.BlueTintColor,
                AssetType.None => CustomTab.GreenTintColor,
                _ => throw new System.ArgumentOutOfRangeException()
            };

            // A surface subtype other than the three listed leaves this null, and the label then
            // gets a null icon path.
            string surfaceIconPath = null;
            if (assetViewModel.Type == AssetType.Surface)
            {
                switch (((SurfaceAssetViewModel) assetViewModel).SubType)
                {
                    case SurfaceAssetModel.AssetSubType.Photogrammetry:
                        surfaceIconPath = SURFACE_ASSET_ICON_PATH;
                        break;
                    case SurfaceAssetModel.AssetSubType.Sculpted:
                        surfaceIconPath = SCULPTED_ICON_PATH;
                        break;
                    case SurfaceAssetModel.AssetSubType.Segmented:
                        surfaceIconPath = SEGMENTED_ICON_PATH;
                        break;
                }
            }

            // Unlike surfaces, an unlisted multimedia subtype falls back to the video icon.
            string multimediaIconPath = null;
            if (assetViewModel.Type == AssetType.Multimedia)
            {
                switch (((MultimediaAssetViewModel) assetViewModel).SubType)
                {
                    case MultimediaAssetModel.AssetSubType.Video:
                        multimediaIconPath = VIDEO_ASSET_ICON_PATH;
                        break;
                    case MultimediaAssetModel.AssetSubType.Image:
                        multimediaIconPath = IMAGE_ASSET_ICON_PATH;
                        break;
                    default:
                        multimediaIconPath = VIDEO_ASSET_ICON_PATH;
                        break;
                }
            }
            
            // Surface and Multimedia take the paths resolved above; the other types map straight
            // to a constant.
            var assetIcon = assetViewModel.Type switch
            {   
                AssetType.Volumetric => VOLUMETRIC_ASSET_ICON_PATH,
                AssetType.Surface => surfaceIconPath,
                AssetType.Multimedia => multimediaIconPath,
                AssetType.None => UNKNOWN_ASSET_ICON_PATH, 
                _ => throw new System.ArgumentOutOfRangeException()
            };
            
            assetNameLabel.value = assetViewModel.AssetModel.Name;
            assetNameLabel.IconColor = assetColor;
            assetNameLabel.IconPath = assetIcon;

            // The description container is hidden on every call.
            descriptionContainer.Hide();
        }
    }
}
