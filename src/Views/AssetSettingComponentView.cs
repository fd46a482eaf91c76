/*
 * Drives one asset-setting card: a thumbnail that acts as a load button, a name field, a creation
 * date, and save, reset and delete buttons whose clicks are forwarded as events. Display reads an
 * AssetSettingViewModel: selection adds a red two-pixel border class pair and hides delete,
 * editing enables save and reset, and a setting used in project settings keeps delete disabled.
 * Workspace roles other than "admin" or "owner" hide all three buttons, and that check runs last
 * so it overrides the earlier delete decision. The launch icon's opacity follows the pointer
 * entering and leaving the thumbnail.
 */
using System;
using Dravinor.Tasks;
using Dravinor.UIComponent;
using Dravinor.ViewModels;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.Views
{
    public class AssetSettingComponentView : View
    {
        /// <summary>
        /// All element names below are built from this prefix, e.g.
        /// "asset-setting-tab__save-button".
        /// </summary>
        private const string ASSET_SETTING_TAB = "asset-setting-tab";
        private const string ASSET_SETTING_THUMBNAIL = ASSET_SETTING_TAB + "__thumbnail";
        private const string LAUNCH_ICON = ASSET_SETTING_TAB + "__launch-icon";
        private const string ASSET_SETTING_NAME = ASSET_SETTING_TAB + "__asset-setting-name-textfield";
        private const string CREATION_DATE = ASSET_SETTING_TAB + "__creation-date-label";
        private const string SAVE_BUTTON = ASSET_SETTING_TAB + "__save-button";
        private const string RESET_BUTTON = ASSET_SETTING_TAB + "__reset-button";
        private const string DELETE_BUTTON = ASSET_SETTING_TAB + "__delete-button";

        /// <summary>
        /// The thumbnail element doubles as the load button; its click raises
        /// EvtAssetSettingClicked.
        /// </summary>
        private VisualElement loadButton;

        private Icon launchIcon;
        
        private InputField assetSettingName;
        private CustomLabel creationDateLabel;

        private CustomButton saveButton;
        private CustomButton resetButton;
        private CustomButton deleteButton;

        public event Action EvtAssetSettingClicked = () => { };
        public event Action EvtAssetSettingDeleteButtonClicked = () => { };
        public event Action EvtAssetSettingSaveButtonClicked = () => { };
        public event Action EvtAssetSettingResetButtonClicked = () => { };
        
        public AssetSettingComponentView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId)
        {
            
        }

        /// <summary>
        /// Save and reset start disabled and are only enabled by Display when the view model
        /// reports an edit.
        /// </summary>
        protected override void Init()
        {
            loadButton = RootVisualElement.Q<VisualElement>(ASSET_SETTING_THUMBNAIL);
            launchIcon = RootVisualElement.Q<Icon>(LAUNCH_ICON);
            assetSettingName = RootVisualElement.Q<InputField>(ASSET_SETTING_NAME);
            
            creationDateLabel = RootVisualElement.Q<CustomLabel>(CREATION_DATE);
            
            saveButton = RootVisualElement.Q<CustomButton>(SAVE_BUTTON);
            saveButton.EnableTooltip();
            resetButton = RootVisualElement.Q<CustomButton>(RESET_BUTTON);
            resetButton.EnableTooltip();
            deleteButton = RootVisualElement.Q<CustomButton>(DELETE_BUTTON);
            deleteButton.EnableTooltip();
            
            saveButton.Enable = false;
            resetButton.Enable = false;
        }

        protected override void RegisterCallbacks()
        {
            loadButton.RegisterCallback<ClickEvent>(_ => EvtAssetSettingClicked.Invoke());
            // Opacity 1 while the pointer is over the thumbnail and 0 after it leaves, so the
            // launch icon appears only on hover.
            loadButton.RegisterCallback<MouseEnterEvent>(_ => launchIcon.style.opacity = 1.0f);
            loadButton.RegisterCallback<MouseLeaveEvent>(_ => launchIcon.style.opacity = 0f);
            
            saveButton.Button.clicked += () => EvtAssetSettingSaveButtonClicked.Invoke();
            resetButton.Button.clicked += () => EvtAssetSettingResetButtonClicked.Invoke();
            deleteButton.Button.clicked += () => EvtAssetSettingDeleteButtonClicked.Invoke();
        }

        /// <summary>
        /// Objects that are not an AssetSettingViewModel are ignored.
        /// </summary>
        public override void Display(in object obj)
        {
            if (obj is AssetSettingViewModel assetSettingViewModel)
            {
                assetSettingName.SetDefaultStringWithoutNotify(assetSettingViewModel.OriginalAssetSetting.Name);

                // Both classes follow the same flag, so the border colour and width turn on and
                // off together.
                loadButton.EnableInClassList("border--red", assetSettingViewModel.IsSelected);
                loadButton.EnableInClassList("border__width--2", assetSettingViewModel.IsSelected);

                loadButton.style.backgroundImage = assetSettingViewModel.OriginalAssetSetting.ThumbnailFile.Load<Texture2D>();
                // A null or empty timestamp shows "-"; otherwise DateTime.Parse reads it with the
                // current culture, which throws FormatException on text it cannot parse, and the
                // "/" in the format is the culture's date separator.
                creationDateLabel.Text = !string.IsNullOrEmpty(assetSettingViewModel.OriginalAssetSetting.CreationTimeStamp) ? DateTime.Parse(assetSettingViewModel.OriginalAssetSetting.CreationTimeStamp).ToString("MM/dd/yyyy") : "-";

                saveButton.Enable = assetSettingViewModel.IsEdited;
                resetButton.Enable = assetSettingViewModel.IsEdited;

                // The selected setting cannot be deleted, so its button is hidden; others show it,
                // enabled only when not used in project settings.
                if(assetSettingViewModel.IsSelected)
                    deleteButton.Hide();
                else
                {
                    deleteButton.Show();
                    deleteButton.Enable = !assetSettingViewModel.IsInProjectSettings;
                }
                    
                
                // The role comes from AppSession rather than the view model, and this runs after
                // the Show above so non-admin, non-owner roles never see delete.
                if((AppSession.CurrentWorkspace.Role != "admin" && AppSession.CurrentWorkspace.Role != "owner"))
                {
                    saveButton.Hide();
                    resetButton.Hide();
                    deleteButton.Hide();
                }
            }
        }
    }
}
