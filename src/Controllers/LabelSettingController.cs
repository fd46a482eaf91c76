/*
 * Keeps one LabelComponentController child for each label of an asset's active setting, and
 * creates each child from a separate UI document found by name. The assignedLabels set stops a
 * label view model from getting a second child, whether creation is immediate or delayed by a
 * frame. When the asset's active setting changes, the set is cleared, and if the new setting is
 * not null the children are destroyed. Deletes and edits reported by children are passed upward as
 * EvtLabelDeleted and EvtLabelUpdated, carrying the LabelModel.
 */
#nullable enable
using System;
using System.Collections;
using System.Collections.Generic;
using Dravinor.Data;
using Dravinor.Models;
using Dravinor.Tasks;
using Dravinor.ViewModels;
using Dravinor.Views;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.Controllers
{
    public class LabelSettingController : Controller<LabelSettingView>
    {
        public event Action<LabelModel> EvtLabelDeleted = (_) => { };
        public event Action<LabelModel> EvtLabelUpdated = (_) => { };
        private const string LABEL_COMPONENT_UI_DOCUMENT_NAME = "LabelComponentUIDocument-container";
        public AssetViewModel AssetViewModel { get; private set; }
        private UIDocument? labelComponentUIDocument;
        private AssetSettingViewModel? currentSettingViewModel;
        
        // Track assigned labels to prevent duplicates
        private readonly HashSet<LabelViewModel> assignedLabels = new();

        protected override void Init()
        {
            // Tries the base asset view model type and then each subtype in turn; a later lookup
            // runs only while all earlier ones returned null.
            AssetViewModel = GetSubscribed<AssetViewModel>();
            if (AssetViewModel is null) AssetViewModel = GetSubscribed<SurfaceAssetViewModel>();
            if (AssetViewModel is null) AssetViewModel = GetSubscribed<MultimediaAssetViewModel>();
            if (AssetViewModel is null) AssetViewModel = GetSubscribed<VolumetricAssetViewModel>();

            currentSettingViewModel = AssetViewModel.ActiveAssetSettingViewModel;
            // Every label child is created from the document found here.
            TryGetUIDocumentByName(LABEL_COMPONENT_UI_DOCUMENT_NAME, out labelComponentUIDocument);

            AssignControllerToAllLabels();
        }

        protected override void RegisterModels() { }

        protected override LabelSettingView InstantiateView()
        {
            var labelSettingVisualElement = primaryUIDocument.visualTreeAsset.Instantiate();
            var labelSettingView = new LabelSettingView(labelSettingVisualElement, null);
            return labelSettingView;
        }

        protected override void RegisterViewEvents()
        {
            // IsActiveLabeling is the flag that GlobalLabelSystemController.AddLabel checks before
            // it adds a label to this asset.
            View.EvtActivateLabels += doesActivate => AssetViewModel.IsActiveLabeling = doesActivate;
            View.EvtToggleAllLabelVisibility += ToggleAllLabelVisibility;
        }

        private void ToggleAllLabelVisibility(bool doesShowAll)
        {
            // Only labels that currently have a child controller here are affected.
            var labelComponentControllers = GetSubcontrollersOfType<LabelComponentController>();
            foreach (var labelComponentController in labelComponentControllers)
            {
                labelComponentController.LabelViewModel.Visibility = doesShowAll;
            }
        }

        protected override void UpdateOnChange()
        {
            // The settings are compared by reference; the set is cleared on any change, so labels
            // of the new setting can get controllers again.
            if (currentSettingViewModel != AssetViewModel.ActiveAssetSettingViewModel)
            {
                currentSettingViewModel = AssetViewModel.ActiveAssetSettingViewModel;
                assignedLabels.Clear();
                if (currentSettingViewModel is not null)
                {
                    DestroySubcontrollers<LabelComponentController>();
                }
            }
        }

        /// <summary>
        /// Unlike DestroySubControllers, this leaves assignedLabels untouched, so labels still in
        /// the set are skipped by later AssignNewControllerToLabel calls.
        /// </summary>
        internal void ClearLabelControllers()
        {
            DestroySubcontrollers<LabelComponentController>();
        }

        protected override void RegisterSubControllerEvents(Controller controller)
        {
            if (controller is LabelComponentController labelComponentController)
            {
                labelComponentController.EvtLabelDeleted += (labelComponentController) =>
                {
                    // The model is read before the child is destroyed. The label view model stays
                    // in assignedLabels, so assigning it again is skipped until the set is
                    // cleared.
                    EvtLabelDeleted(labelComponentController.LabelViewModel.LabelModel);
                    DestroySubcontroller(labelComponentController);
                };

                labelComponentController.EvtLabelUpdated += (label) =>
                {
                    EvtLabelUpdated(label);
                };
            }
        }

        private void AssignControllerToAllLabels()
        {
            // Existing children are destroyed first. assignedLabels is not cleared here, so only
            // labels not yet in the set get a new child.
            DestroySubcontrollers<LabelComponentController>();

            if (AssetViewModel.ActiveAssetSettingViewModel is null) return;

            foreach (var label in AssetViewModel.ActiveAssetSettingViewModel.EditedAssetSetting.LabelList)
            {
                AssignNewControllerToLabel(label.GetViewModel());
            }
        }

        internal void DestroySubControllers()
        {
            assignedLabels.Clear();
            DestroySubcontrollers<LabelComponentController>();
        }

        internal void AssignNewControllerToLabel(LabelViewModel labelViewModel, bool isDelayed = false)
        {
            // An immediate request claims the label in assignedLabels right away; a delayed one
            // claims it only when the coroutine resumes.
            if (!isDelayed)
            {
                // Check if this label already has a controller assigned
                if (!assignedLabels.Add(labelViewModel))
                {
                    return; // Already processed
                }
                
                Controller.Create<LabelComponentController>(this, labelComponentUIDocument, labelViewModel);
            }
            else
            {
                _ = DelayedLabelCreation(labelViewModel).StartAsCoroutine();
            }
        }

        private IEnumerator DelayedLabelCreation(LabelViewModel labelViewModel)
        {
            // Waits one frame. If the same label was claimed in the meantime, for example by an
            // immediate call, Add returns false and no second child is created.
            yield return null;
            
            // Check again after delay
            if (!assignedLabels.Add(labelViewModel))
            {
                yield break;
            }
            
            Controller.Create<LabelComponentController>(this, labelComponentUIDocument, labelViewModel);
        }

        /// <summary>
        /// Focuses the first child whose label Id matches; nothing happens if none match.
        /// </summary>
        internal void FocusLabelTextFieldById(string labelId)
        {
            var labelComponentControllers = GetSubcontrollersOfType<LabelComponentController>();

            foreach (var labelComponentController in labelComponentControllers)
            {
                if (labelComponentController.LabelViewModel.Id == labelId)
                {
                    labelComponentController.FocusViewTextField();
                    return;
                }
            }
        }
    }
}
