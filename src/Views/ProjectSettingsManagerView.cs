/*
 * Manages the list of project setting cards and a name field for creating a new setting. Display
 * stores the existing setting names in lowercase and hides the name field and save button for
 * workspace roles other than admin or owner. Each edit of the name re-runs validation, which
 * enables the save button only for a non-empty name not already taken, ignoring case. Saving
 * raises the create event with the typed name and clears the field. Card sub views are appended to
 * the container, and ToggleVisibility works on the inner panel.
 */
using System;
using System.Collections.Generic;
using Dravinor.UIComponent;
using Dravinor.ViewModels;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.Views
{
  public class ProjectSettingsManagerView : View, ICompositeView
  {
    public const string PROJECT_SETTING_MANAGER = "project-settings-manager";
    const string PROJECT_SETTINGS_CONTAINER = PROJECT_SETTING_MANAGER + "__container";
    const string NAME_INPUT = PROJECT_SETTING_MANAGER + "__name-textfield";
    const string SAVE_BUTTON = PROJECT_SETTING_MANAGER + "__name-save";
    const string ENABLED_BUTTON_CLASS_NAME = "project-settings-manager__button-app--enabled";

    public event Action<string> EvtCreateProjectSettingButtonClicked = delegate { };

    VisualElement projectSettingsContainer;
    InputField nameTextField;
    /// <summary>
    /// Holds lowercased names, cleared and refilled on each Display, so validation compares without
    /// regard to case.
    /// </summary>
    readonly List<string> existingProjectSettingNames = new();
    CustomButton saveButton;
    VisualElement projectSettingManagerPanel;

    public ProjectSettingsManagerView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null)
      : base(uiDocument, rootVisualElementId, viewId)
    {
    }

    public ProjectSettingsManagerView(VisualElement rootVisualElement, string viewId = null)
      : base(rootVisualElement, viewId)
    {
    }

    public ProjectSettingsManagerView(VisualTreeAsset visualTreeAsset, string viewId = null)
      : base(visualTreeAsset, viewId)
    {
    }

    protected override void Init()
    {
      projectSettingManagerPanel = RootVisualElement.Q<VisualElement>(PROJECT_SETTING_MANAGER);
      projectSettingsContainer = RootVisualElement.Q<VisualElement>(PROJECT_SETTINGS_CONTAINER);
      nameTextField = RootVisualElement.Q<InputField>(NAME_INPUT);
      saveButton = RootVisualElement.Q<CustomButton>(SAVE_BUTTON);
      // Validation runs once here so the save button's enabled state matches the field's starting
      // text.
      SaveProjectSettingValidation(nameTextField.value);
    }

    void SaveProjectSettingValidation(string value)
    {
      // The typed value is lowercased before the lookup. If "default" exists, typing "Default"
      // disables save. An empty string also disables it.
      saveButton.Button.SetEnabled(!existingProjectSettingNames.Contains(value.ToLower()) && value != string.Empty);
    }

    protected override void RegisterCallbacks()
    {
      saveButton.Button.clicked += () =>
      {
        // The name is passed as typed and the field is cleared afterward, so the event receives
        // the text before clearing.
        EvtCreateProjectSettingButtonClicked?.Invoke(nameTextField.value);
        nameTextField.ClearText();
      };

      nameTextField.RegisterValueChangedCallback(evt => { SaveProjectSettingValidation(evt.newValue); });
    }

    public override void Display(in object obj)
    {
      if (obj is ProjectViewModel viewModel)
      {
        existingProjectSettingNames.Clear();
        foreach (var projectSetting in viewModel.ProjectModel.ProjectSettingList)
          existingProjectSettingNames.Add(projectSetting.Name.ToLower());

        // Any role other than exactly "admin" or "owner" hides the creation controls. Nothing here
        // shows them again for a later view model.
        if (AppSession.CurrentWorkspace.Role != "admin" && AppSession.CurrentWorkspace.Role != "owner")
        {
          nameTextField.Hide();
          saveButton.Hide();
        }
      }
    }

    public void AddSubView(View subView)
    {
      if (subView is not ProjectSettingComponentView projectSettingComponentView)
        return;

      // Only ProjectSettingComponentView cards are added. Other views are ignored.
      projectSettingsContainer.Add(projectSettingComponentView);
    }

    public void RegisterSubviewEvents(View subView)
    {
    }

    public void ClearProjectSettingButtons()
    {
      // Removes every card from the container, for example before a new set is added.
      projectSettingsContainer.Clear();
    }

    public override void ToggleVisibility()
    {
      // Visibility is toggled on the inner manager panel rather than on the root element.
      projectSettingManagerPanel.ToggleVisibility();
    }

    public void ToggleResetAndOverrideButtons(bool isPanelSettingEdited)
    {
      // This sets the enabled state of the CustomButton element itself, while validation sets the
      // state of its inner Button, so the two are tracked on different elements.
      saveButton.SetEnabled(isPanelSettingEdited);
      saveButton.EnableInClassList(ENABLED_BUTTON_CLASS_NAME, isPanelSettingEdited);
    }
  }
}
