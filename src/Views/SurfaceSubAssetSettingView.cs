/*
 * A per-child panel with a foldout and a colour field. Display titles the foldout with the
 * setting's name and shows the setting's original colour. A user colour change raises
 * EvtColorUpdated, which SurfaceAssetSettingView relays with this view's Id. Display quietly
 * ignores objects that are not a SurfaceAssetSettingViewModel.
 */
using System;
using Dravinor.Models;
using Dravinor.UIComponent;
using Dravinor.ViewModels;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.Views
{
    public class SurfaceSubAssetSettingView : View
    {
        private const string PANEL_ID = "surface-subasset-settings";
        /// <summary>
        /// Both names must match elements in the UI tree, because Init looks them up with Q.
        /// </summary>
        private const string FOLDOUT = PANEL_ID + "__foldout";
        private const string COLOR_FIELD = PANEL_ID + "__color-field";

        private Foldout foldout;
        private ColorField colorField;

        public event Action<Color> EvtColorUpdated = a => { };

        public SurfaceSubAssetSettingView(VisualElement rootVisualElement, string viewId = null) : base(
            rootVisualElement,
            viewId)
        {
        }

        protected override void Init()
        {
            foldout = RootVisualElement.Q<Foldout>(FOLDOUT);
            colorField = RootVisualElement.Q<ColorField>(COLOR_FIELD);
        }

        protected override void RegisterCallbacks()
        {
            colorField.RegisterValueChangedCallback(ChangeColor);
        }

        public override void Display(in object obj)
        {
            if (obj is not SurfaceAssetSettingViewModel viewModel) return;
            foldout.text = viewModel.Name;
            // This is a direct cast, so it throws InvalidCastException if OriginalAssetSetting is
            // another model type. It reads the original setting rather than the edited one.
            var model = (SurfaceAssetSettingModel)viewModel.OriginalAssetSetting;
            // Setting the colour without notify keeps Display from raising EvtColorUpdated.
            colorField.SetValueWithoutNotify(model.Color);
        }

        private void ChangeColor(ChangeEvent<Color> evt)
        {
            EvtColorUpdated?.Invoke(evt.newValue);
        }
    }
}
