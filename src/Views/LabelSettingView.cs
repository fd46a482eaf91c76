/*
 * Wires the label settings panel to its view model and turns user input into events. Toggle
 * changes raise the activate and show-all events. Hovering the panel raises a soft-highlight
 * event, and any pointer press inside it or a label sub view raises a tab-select event, both
 * tagged "label-tab". Display copies state from an AssetViewModel into the toggles without raising
 * events. Label component sub views go into the scroll view, and focusing one scrolls it into
 * view.
 */
using System;
using Dravinor.Data;
using Dravinor.UIComponent;
using Dravinor.ViewModels;
using UnityEngine.UIElements;

namespace Dravinor.Views
{
  public class LabelSettingView : View, ICompositeView, IAssetSettingView
  {
    public const string PANEL_ID = "label-setting-panel";
    const string LABELS_DISPLAY_TOGGLE = PANEL_ID + "__master-display-toggle";
    const string ACTIVATE_LABELING_TOGGLE = PANEL_ID + "__active-labeling-toggle";
    const string LABEL_SCROLL_VIEW = PANEL_ID + "__scrollview";
    const string LABEL_CONTAINER = PANEL_ID + "__container";

    public event Action<bool> EvtActivateLabels = delegate { };
    public event Action<bool> EvtToggleAllLabelVisibility = delegate { };
    public event Action<bool, string> EvtToggleSubSidebarTabSoftHighlight = delegate { };
    public event Action<string> EvtSelectSubSidebarTab = delegate { };

    CustomToggle displayLabelsToggle;
    CustomToggle activateLabelingToggle;
    ScrollView labelScrollView;
    VisualElement labelContainer;
    bool isHovered;

    /// <summary>
    /// The setter raises the highlight event only when the value actually changes, so repeated over
    /// or out events while already in that state fire nothing.
    /// </summary>
    bool IsHovered
    {
      get => isHovered;
      set
      {
        if (isHovered == value) return;
        isHovered = value;
        EvtToggleSubSidebarTabSoftHighlight?.Invoke(isHovered, "label-tab");
      }
    }

    public LabelSettingView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId) { }

    protected override void Init()
    {
      labelContainer = RootVisualElement.Q<VisualElement>(LABEL_CONTAINER);
      displayLabelsToggle = RootVisualElement.Q<CustomToggle>(LABELS_DISPLAY_TOGGLE);
      activateLabelingToggle = RootVisualElement.Q<CustomToggle>(ACTIVATE_LABELING_TOGGLE);
      labelScrollView = RootVisualElement.Q<ScrollView>(LABEL_SCROLL_VIEW);
    }

    protected override void RegisterCallbacks()
    {
      activateLabelingToggle?.RegisterValueChangedCallback(evt => EvtActivateLabels(evt.newValue));
      displayLabelsToggle?.RegisterValueChangedCallback(evt => EvtToggleAllLabelVisibility(evt.newValue));

      RootVisualElement.RegisterCallback<PointerOverEvent>(_ => { IsHovered = true; });
      RootVisualElement.RegisterCallback<PointerOutEvent>(_ => { IsHovered = false; });

      // This query only reaches elements present at registration time, so label sub views added
      // later get the same handler in AddSubView.
      RootVisualElement.Query<VisualElement>().ForEach(element =>
      {
        element.RegisterCallback<PointerDownEvent>(_ => EvtSelectSubSidebarTab("label-tab"));
      });
    }

    public override void Display(in object obj)
    {
      if (obj is not AssetViewModel assetViewModel) return;

      labelContainer.Show();
      // SetValueWithoutNotify keeps this model-to-view sync from firing EvtActivateLabels back at
      // the model.
      activateLabelingToggle.SetValueWithoutNotify(assetViewModel.IsActiveLabeling);

      var labels = assetViewModel.ActiveAssetSettingViewModel.EditedAssetSetting;
      if (labels == null) return;

      // The master toggle reads on only when every label is visible: it starts true and the first
      // hidden label turns it off and ends the scan. For example, visible, hidden, visible gives
      // false at the second label. An empty list leaves it true.
      displayLabelsToggle.SetValueWithoutNotify(true);

      foreach (var label in labels.GetViewModel().EditedAssetSetting.LabelList)
      {
        if (label.Visibility) continue;

        displayLabelsToggle.SetValueWithoutNotify(false);
        break;
      }
    }

    public void AddSubView(View subView)
    {
      // Any view other than a LabelComponentView is ignored.
      if (subView is not LabelComponentView labelComponentView) return;

      labelScrollView.Add(labelComponentView);

      // Each element of the added label gets a pointer-down handler, so clicks inside a label also
      // select the label tab.
      labelComponentView.RootVisualElement.Query<VisualElement>().ForEach(element =>
      {
        element.RegisterCallback<PointerDownEvent>(_ => EvtSelectSubSidebarTab("label-tab"));
      });
    }

    public void RegisterSubviewEvents(View subView)
    {
      if (subView is not LabelComponentView labelComponentView) return;
      // A focused label component passes its element here, and the panel's scroll view scrolls to
      // it.
      labelComponentView.EvtOnFocused += ScrollToLabelComponent;
    }

    void ScrollToLabelComponent(VisualElement labelVisualElement)
    {
      labelScrollView.ScrollTo(labelVisualElement);
    }
  }
}
