/*
 * Edits a cutout box through three MinMaxSliders, one range per axis, and passes changes out as
 * events. Init finds the sliders and sets each one to the range -1 to 1. RegisterCallbacks routes
 * every slider change to one handler that reports all three ranges together, and it wires hover
 * and press on the root to the sub-sidebar tab events with the id "cutout-box-tab". Display loads
 * the ranges from a settings view model's model without firing change callbacks.
 */
using UnityEngine;
using UnityEngine.UIElements;
using Dravinor.Models;
using System;

namespace Dravinor.Views
{
    public class VolumetricCutoutBoxView : View, IAssetSettingView
    {
        public event Action<Vector2, Vector2, Vector2> EvtCutoutboxRangeUpdated;
        /// <summary>
        /// These events start with empty handlers, so Invoke needs no null check.
        /// </summary>
        public event Action<bool, string> EvtToggleSubSidebarTabSoftHighlight = (_,__) => { };
        public event Action<string> EvtSelectSubSidebarTab = _ => { };

        private const string PANEL_ID = "volumetric-asset-setting";
        private const string CUTOUTBOX_RANGE_SLIDER_X = "volumetric-asset-setting__cutoutboxx-range-slider";
        private const string CUTOUTBOX_RANGE_SLIDER_Y = "volumetric-asset-setting__cutoutboxy-range-slider";
        private const string CUTOUTBOX_RANGE_SLIDER_Z = "volumetric-asset-setting__cutoutboxz-range-slider";

        private MinMaxSlider cutoutboxRangeXSlider;
        private MinMaxSlider cutoutboxRangeYSlider;
        private MinMaxSlider cutoutboxRangeZSlider;

        private bool isHovered;

        /// <summary>
        /// Raises the tab highlight only when the hover state actually changes.
        /// </summary>
        private bool IsHovered
        {
            get => isHovered;
            set
            {
                if (isHovered != value)
                {
                    isHovered = value;
                    EvtToggleSubSidebarTabSoftHighlight.Invoke(isHovered, "cutout-box-tab");
                }
            }
        }


        public VolumetricCutoutBoxView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId) { }


        protected override void Init()
        {
            cutoutboxRangeXSlider = RootVisualElement.Q<MinMaxSlider>(CUTOUTBOX_RANGE_SLIDER_X);
            cutoutboxRangeYSlider = RootVisualElement.Q<MinMaxSlider>(CUTOUTBOX_RANGE_SLIDER_Y);
            cutoutboxRangeZSlider = RootVisualElement.Q<MinMaxSlider>(CUTOUTBOX_RANGE_SLIDER_Z);

            // A slider that is not found in the tree is skipped, and each slider that is found
            // starts at the full -1 to 1 range.
            if (cutoutboxRangeXSlider != null)
            {
                cutoutboxRangeXSlider.value = new Vector2(-1, 1);
            }

            if (cutoutboxRangeYSlider != null)
            {
                cutoutboxRangeYSlider.value = new Vector2(-1, 1);
            }

            if (cutoutboxRangeZSlider != null)
            {
                cutoutboxRangeZSlider.value = new Vector2(-1, 1);
            }
        }

        protected override void RegisterCallbacks()
        {
            cutoutboxRangeXSlider?.RegisterValueChangedCallback(ChangeCutoutboxRange);

            cutoutboxRangeYSlider?.RegisterValueChangedCallback(ChangeCutoutboxRange);

            cutoutboxRangeZSlider?.RegisterValueChangedCallback(ChangeCutoutboxRange);

            // register SoftHighlightOnHover
            RootVisualElement.RegisterCallback<PointerOverEvent>(_ => { IsHovered = true; });
            RootVisualElement.RegisterCallback<PointerOutEvent>(_ => { IsHovered = false; });

            // register click event
            RootVisualElement.Query().ForEach(element =>
            {
                element.RegisterCallback<PointerDownEvent>(_ => {
                    EvtSelectSubSidebarTab.Invoke("cutout-box-tab");
                });
            });
        }

        public override void Display(in object obj)
        {
            if (!(obj is VolumetricAssetSettingViewModel volumetricAssetSettingViewModel))
            {
                return;
            }

            // The cast throws if the edited setting is not a VolumetricAssetSettingModel. Each
            // slider pairs the same axis from CutoutBoxMin and CutoutBoxMax, so X shows (Min.x,
            // Max.x). Because the values are set without notify, loading them does not raise
            // EvtCutoutboxRangeUpdated.
            var volumetricAssetSettingModel = (VolumetricAssetSettingModel)volumetricAssetSettingViewModel.EditedAssetSetting;
            cutoutboxRangeXSlider.SetValueWithoutNotify(new Vector2(volumetricAssetSettingModel.CutoutBoxMin.x, volumetricAssetSettingModel.CutoutBoxMax.x));
            cutoutboxRangeYSlider.SetValueWithoutNotify(new Vector2(volumetricAssetSettingModel.CutoutBoxMin.y, volumetricAssetSettingModel.CutoutBoxMax.y));
            cutoutboxRangeZSlider.SetValueWithoutNotify(new Vector2(volumetricAssetSettingModel.CutoutBoxMin.z, volumetricAssetSettingModel.CutoutBoxMax.z));
        }

        private void ChangeCutoutboxRange(ChangeEvent<Vector2> evt)
        {
            // The event argument is ignored and all three sliders are read, so a move on one axis
            // still reports the whole box as (min, max) per axis. For example, moving X to -0.5..1
            // with the others untouched sends (-0.5, 1), (-1, 1), (-1, 1).
            EvtCutoutboxRangeUpdated?.Invoke(new Vector2(cutoutboxRangeXSlider.value.x, cutoutboxRangeXSlider.value.y), new Vector2(cutoutboxRangeYSlider.value.x, cutoutboxRangeYSlider.value.y), new Vector2(cutoutboxRangeZSlider.value.x, cutoutboxRangeZSlider.value.y));
        }
    }
}
