/*
 * Shows one project setting as a card with a thumbnail that works as a load button, a name field,
 * a creation date, asset-count labels, and save, reset, delete and default buttons with tooltips.
 * Clicks are forwarded as parameterless events. Init disables save and reset and fills the counts
 * from the session's current project rather than from any view model. Display marks the selected
 * card with a red border and hides the default and delete buttons for the default setting, and
 * also hides delete for the selected one. It enables save and reset only while the setting is
 * edited.
 */
using System;
using System.Collections.Generic;
using Dravinor.Data;
using Dravinor.Models;
using Dravinor.UIComponent;
using Dravinor.ViewModels;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.Views
{
  public class ProjectSettingComponentView : View
  {
    const string PROJECT_SETTING_TAB = "project-setting-tab";
    const string PROJECT_SETTING_THUMBNAIL = PROJECT_SETTING_TAB + "__thumbnail";
    const string LAUNCH_ICON = PROJECT_SETTING_TAB + "__launch-icon";
    const string PROJECT_SETTING_NAME = PROJECT_SETTING_TAB + "__project-setting-name-textfield";
    const string CREATION_DATE = PROJECT_SETTING_TAB + "__creation-date-label";
    const string SURFACE_COUNT = PROJECT_SETTING_TAB + "__surface-asset-count";
    const string VOLUMETRIC_COUNT = PROJECT_SETTING_TAB + "__volumetric-asset-count";
    const string VIDEO_COUNT = PROJECT_SETTING_TAB + "__video-asset-count";
    const string IMAGE_COUNT = PROJECT_SETTING_TAB + "__image-asset-count";
    const string SAVE_BUTTON = PROJECT_SETTING_TAB + "__save-button";
    const string RESET_BUTTON = PROJECT_SETTING_TAB + "__reset-button";
    const string DELETE_BUTTON = PROJECT_SETTING_TAB + "__delete-button";
    const string DEFAULT_BUTTON = PROJECT_SETTING_TAB + "__default-button";

    public event Action EvtProjectSettingClicked = delegate { };
    public event Action EvtProjectSettingDeleteButtonClicked = delegate { };
    public event Action EvtProjectSettingDefaultButtonClicked = delegate { };
    public event Action EvtProjectSettingSaveButtonClicked = delegate { };
    public event Action EvtProjectSettingResetButtonClicked = delegate { };

    VisualElement loadButton;
    Icon launchIcon;
    InputField projectSettingName;
    CustomLabel creationDateLabel;
    CustomLabel surfaceCountLabel;
    CustomLabel volumeCountLabel;
    CustomLabel videoCountLabel;
    CustomLabel imageCountLabel;
    CustomButton saveButton;
    CustomButton resetButton;
    CustomButton deleteButton;
    CustomButton defaultButton;

    public ProjectSettingComponentView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null)
      : base(uiDocument, rootVisualElementId, viewId)
    {
    }

    public ProjectSettingComponentView(VisualElement rootVisualElement, string viewId = null)
      : base(rootVisualElement, viewId)
    {
    }

    public ProjectSettingComponentView(VisualTreeAsset visualTreeAsset, string viewId = null)
      : base(visualTreeAsset, viewId)
    {
    }

    protected override void Init()
    {
      // The thumbnail element serves as the load button: clicking it raises
      // EvtProjectSettingClicked, and hovering it reveals the launch icon.
      loadButton = RootVisualElement.Q<VisualElement>(PROJECT_SETTING_THUMBNAIL);
      launchIcon = RootVisualElement.Q<Icon>(LAUNCH_ICON);
      projectSettingName = RootVisualElement.Q<InputField>(PROJECT_SETTING_NAME);
      creationDateLabel = RootVisualElement.Q<CustomLabel>(CREATION_DATE);
      surfaceCountLabel = RootVisualElement.Q<CustomLabel>(SURFACE_COUNT);
      volumeCountLabel = RootVisualElement.Q<CustomLabel>(VOLUMETRIC_COUNT);
      videoCountLabel = RootVisualElement.Q<CustomLabel>(VIDEO_COUNT);
      imageCountLabel = RootVisualElement.Q<CustomLabel>(IMAGE_COUNT);
      saveButton = RootVisualElement.Q<CustomButton>(SAVE_BUTTON);
      saveButton.EnableTooltip();
      resetButton = RootVisualElement.Q<CustomButton>(RESET_BUTTON);
      resetButton.EnableTooltip();
      deleteButton = RootVisualElement.Q<CustomButton>(DELETE_BUTTON);
      deleteButton.EnableTooltip();
      defaultButton = RootVisualElement.Q<CustomButton>(DEFAULT_BUTTON);
      defaultButton.EnableTooltip();

      // Save and reset start disabled and are enabled only when Display receives a view model with
      // IsEdited true.
      saveButton.Enable = false;
      resetButton.Enable = false;
      // The counts are taken once here from AppSession.CurrentProject. Display does not refresh
      // them.
      DisplayAssetCount(AppSession.CurrentProject);
    }

    protected override void RegisterCallbacks()
    {
      loadButton.RegisterCallback<ClickEvent>(_ => { EvtProjectSettingClicked(); });
      // The launch icon is made fully opaque while the mouse is over the thumbnail and fully
      // transparent when it leaves.
      loadButton.RegisterCallback<MouseEnterEvent>(_ => { launchIcon.style.opacity = 1; });
      loadButton.RegisterCallback<MouseLeaveEvent>(_ => { launchIcon.style.opacity = 0; });
      deleteButton.Button.RegisterCallback<ClickEvent>(_ => { EvtProjectSettingDeleteButtonClicked(); });

      defaultButton.Button.clicked += () => { EvtProjectSettingDefaultButtonClicked(); };
      saveButton.Button.clicked += () => { EvtProjectSettingSaveButtonClicked(); };
      resetButton.Button.clicked += () => { EvtProjectSettingResetButtonClicked(); };
    }
    
    public override void Display(in object obj)
    {
      if (obj is ProjectSettingViewModel viewModel)
      {
        projectSettingName.SetDefaultStringWithoutNotify(viewModel.OriginalProjectSetting.Name);
        // Both classes follow IsSelected, so the border appears and disappears together with its
        // width.
        loadButton.EnableInClassList("border--red", viewModel.IsSelected);
        loadButton.EnableInClassList("border__width--2", viewModel.IsSelected);
        defaultButton.SetVisible(!viewModel.IsDefault);
        // Delete is visible only for a setting that is neither default nor selected. For example,
        // IsDefault false and IsSelected true shows the default button but hides delete.
        deleteButton.SetVisible(!viewModel.IsDefault && !viewModel.IsSelected);
        // A null or empty timestamp shows "-". Otherwise it is parsed with the current culture and
        // written month/day/year. The "/" in a custom format string becomes the culture's date
        // separator, and a string DateTime.Parse cannot read throws FormatException.
        creationDateLabel.Text = !string.IsNullOrEmpty(viewModel.OriginalProjectSetting.CreationTimeStamp)
          ? DateTime.Parse(viewModel.OriginalProjectSetting.CreationTimeStamp).ToString("MM/dd/yyyy")
          : "-";
        loadButton.style.backgroundImage = viewModel.OriginalProjectSetting.ThumbnailFile.Load<Texture2D>();
        resetButton.Enable = viewModel.IsEdited;
        saveButton.Enable = viewModel.IsEdited;
      }
    }
    
    void DisplayAssetCount(ProjectModel project)
    {
      // Tallies assets per type: the first asset of a type sets 1 and each later one adds 1. For
      // example, two Surface and three Multimedia assets give {Surface: 2, Multimedia: 3}.
      var assetTypeDictionary = new Dictionary<AssetType, int>();

      foreach (var asset in project.AssetList)
      {
        var assetType = asset.Type;
        if (!assetTypeDictionary.ContainsKey(assetType))
          assetTypeDictionary[assetType] = 1;
        else
          assetTypeDictionary[assetType] += 1;
      }

      // display asset count per asset type
      foreach (var assetCountEntry in assetTypeDictionary)
      {
        var assetTypeKey = assetCountEntry.Key;
        var assetCount = assetCountEntry.Value.ToString();
        // Only types found in the list are written, so a type with no assets keeps the label's
        // existing text instead of showing 0. The image count label is not set here.
        if (assetTypeKey == AssetType.Surface)
          surfaceCountLabel.Text = assetCount;
        else if (assetTypeKey == AssetType.Multimedia)
          // Video + Image Asset
          videoCountLabel.Text = assetCount;
        else if (assetTypeKey == AssetType.Volumetric)
          volumeCountLabel.Text = assetCount; // Volumetric Asset
      }
    }
  }
}
