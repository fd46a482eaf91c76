/*
 * Hosts the list of asset-setting cards and a name field with a save button that requests a new
 * setting under the typed name. Display records the lowercased names of the asset's existing
 * settings, and the save button is enabled only when the typed text is non-empty and its lowercase
 * form is not among them. Hover and pointer-press handling mirror the info panel but target
 * "asset-settings-tab". Cards added through AddSubView get their own press handlers, because the
 * query in RegisterCallbacks only reaches elements present when it ran.
 */
using System;
using System.Collections.Generic;
using Dravinor.UIComponent;
using Dravinor.ViewModels;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.Views
{
    public class AssetSettingsManagerView : View, ICompositeView, IAssetSettingView
    {
        private const string ASSET_SETTING_MANAGER = "asset-settings-manager";
        private const string ASSET_SETTINGS_CONTAINER = ASSET_SETTING_MANAGER + "__container";
        private const string NAME_INPUT = ASSET_SETTING_MANAGER + "__name-textfield";
        private const string SAVE_ASSET_SETTING = ASSET_SETTING_MANAGER + "__name-save";
        
        private VisualElement assetSettingsContainer;
        private InputField nameTextField;
        private CustomButton saveAsset;
        private VisualElement assetSettingManagerPanel;
        
        public event Action<string> EvtCreateAssetSettingButtonClicked = _ => { };
        
        public event Action<bool, string> EvtToggleSubSidebarTabSoftHighlight = (_, _) => { };
        
        public event Action<string> EvtSelectSubSidebarTab = _ => { };

        /// <summary>
        /// Lowercased names of the current asset's settings, rebuilt by each Display call and used
        /// for the case-insensitive duplicate check.
        /// </summary>
        private readonly List<string> existingAssetSettingNames = new List<string>();

        private IAssetSettingView assetSettingViewImplementation;

        private bool isHovered;

        private bool IsHovered
        {
            get => isHovered;
            set
            {
                if(isHovered == value)
                    return;
                
                isHovered = value;
                EvtToggleSubSidebarTabSoftHighlight.Invoke(isHovered, "asset-settings-tab");
            }
        }
        
        public AssetSettingsManagerView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId)
        {
          
        }

        /// <summary>
        /// Validation here runs before any Display call, while the name list is still empty, so at
        /// this point only an empty field disables the button.
        /// </summary>
        protected override void Init()
        {
            assetSettingManagerPanel = RootVisualElement.Q<VisualElement>(ASSET_SETTING_MANAGER);
            
            assetSettingsContainer = RootVisualElement.Q<VisualElement>(ASSET_SETTINGS_CONTAINER);
            
            nameTextField = RootVisualElement.Q<InputField>(NAME_INPUT);
            
            saveAsset = RootVisualElement.Q<CustomButton>(SAVE_ASSET_SETTING);
            saveAssetButtonValidation(nameTextField.value);
        }

        /// <summary>
        /// Enables the button only for non-empty text not already taken; with "Default" stored as
        /// "default", typing "DEFAULT" or "default" disables it, and "Preset" enables it. ToLower
        /// uses the current culture.
        /// </summary>
        private void saveAssetButtonValidation(string value)
        {
            saveAsset.Button.SetEnabled(!existingAssetSettingNames.Contains(value.ToLower()) && value != string.Empty);
        }

        protected override void RegisterCallbacks()
        {
            // The typed name is sent before the field is cleared; the duplicate list is not
            // updated here and only changes on the next Display.
            saveAsset.Button.clicked += () =>
            {
                EvtCreateAssetSettingButtonClicked?.Invoke(nameTextField.value);
                nameTextField.ClearText();
            };

            // Revalidates on every edit, so the button tracks the field text.
            nameTextField.RegisterValueChangedCallback(evt => 
            { 
                saveAssetButtonValidation(evt.newValue);
            });
            
            RootVisualElement.RegisterCallback<PointerOverEvent>(_ => IsHovered = true);
            RootVisualElement.RegisterCallback<PointerOutEvent>(_ => IsHovered = false);

            RootVisualElement.Query<VisualElement>().ForEach(element =>
            {
                element.RegisterCallback<PointerDownEvent>(_ =>
                {
                    EvtSelectSubSidebarTab.Invoke("asset-settings-tab");
                });
            });
        }

        public override void Display(in object obj)
        {
            // The list is cleared first so names from a previously displayed asset do not block
            // new names.
            if (obj is AssetViewModel assetViewModel)
            {
                existingAssetSettingNames.Clear();
                foreach (var setting in assetViewModel.AssetModel.AssetSettings)
                {
                    existingAssetSettingNames.Add(setting.Name.ToLower());
                }

                // Only admins and owners see the field and button that create a preset.
                if (AppSession.CurrentWorkspace.Role != "admin" && AppSession.CurrentWorkspace.Role != "owner")
                {
                    nameTextField.Hide();
                    saveAsset.Hide();
                }
            }
        }

        /// <summary>
        /// Only AssetSettingComponentView instances are added; other views are ignored. The press
        /// handler is attached to each element of the card so that pressing anywhere in it also
        /// selects the settings tab.
        /// </summary>
        public void AddSubView(View subView)
        {
            if (subView is AssetSettingComponentView assetSettingComponentView)
            {
                assetSettingsContainer.Add(assetSettingComponentView);
                assetSettingComponentView.RootVisualElement.Query<VisualElement>().ForEach(element =>
                {
                    element.RegisterCallback<PointerDownEvent>(_ =>
                    {
                        EvtSelectSubSidebarTab.Invoke("asset-settings-tab");
                    });
                });
            }
        }

        public void RegisterSubviewEvents(View subView) { }

        /// <summary>
        /// Toggles the inner panel found in Init by name rather than the root element.
        /// </summary>
        public override void ToggleVisibility()
        {
            assetSettingManagerPanel.ToggleVisibility();
        }
    }
}
