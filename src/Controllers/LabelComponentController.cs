/*
 * Backs one label's row in a label list. It takes the subscribed LabelViewModel, passes it to a
 * view built from the primary UI document's template, and turns the view's delete and edit events
 * into its own events for the parent to handle.
 */
using System;
using Dravinor.Data;
using Dravinor.Views;
using UnityEngine.UIElements;

namespace Dravinor.Controllers
{
    public class LabelComponentController : Controller<LabelComponentView>
    {
        public event Action<LabelComponentController> EvtLabelDeleted = (_) => { };
        public event Action<LabelModel> EvtLabelUpdated = (_) => { };
        public LabelViewModel LabelViewModel { get; private set; }

        protected override void Init()
        {
            LabelViewModel = GetSubscribed<LabelViewModel>();
        }

        protected override void RegisterModels() { }

        protected override LabelComponentView InstantiateView()
        {
            var labelComponentVisualElement = primaryUIDocument.visualTreeAsset.Instantiate();
            var labelComponentView = new LabelComponentView(labelComponentVisualElement);

            labelComponentView.LabelViewModel = LabelViewModel;

            return labelComponentView;
        }

        protected override void RegisterViewEvents()
        {
            View.EvtDeleteClicked += () =>
            {
                // The label is unloaded before EvtLabelDeleted fires; destroying this controller
                // is left to whoever handles the event.
                LabelViewModel.Unload();
                EvtLabelDeleted.Invoke(this);
            };
            View.EvtLabelPropertyEdited += () =>
            {
                EvtLabelUpdated(LabelViewModel.LabelModel);
            };
        }
        internal void FocusViewTextField() => View.FocusTextField();
    }
}
