/*
 * Edits one label through a row with a visibility toggle, a name field and a delete button. UI
 * edits write straight into the LabelViewModel property and then raise EvtLabelPropertyEdited, so
 * that property must be set before the user interacts. Display only copies values from the model
 * it is given into the controls and does not assign the property. Delete clicks are only passed on
 * as an event.
 */
using System;
using Dravinor.UIComponent;
using Dravinor.ViewModels;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;

namespace Dravinor.Views
{
    public class LabelComponentView : View
    {
        private const string DISPLAY_TOGGLE = "label__display-toggle";
        private const string NAME_TEXTFIELD = "label__name-textfield";
        private const string DELETE_BUTTON = "label__delete-button";

        private Toggle displayToggle;
        private InputField nameTextField;
        private Button deleteButton;

        public LabelViewModel LabelViewModel { get; set; }

        public event Action EvtDeleteClicked = () => {};
        public event Action<VisualElement> EvtOnFocused = (a) => { };
        public event Action EvtLabelPropertyEdited = () => { };

        public LabelComponentView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null) : base(uiDocument, rootVisualElementId, viewId) { }
        public LabelComponentView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId) { }
        public LabelComponentView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset, viewId) { }

        protected override void Init()
        {
            displayToggle = RootVisualElement.Q<Toggle>(DISPLAY_TOGGLE);
            nameTextField = RootVisualElement.Q<InputField>(NAME_TEXTFIELD);
            deleteButton = RootVisualElement.Q<Button>(DELETE_BUTTON);
        }

        protected override void RegisterCallbacks()
        {
            displayToggle.RegisterValueChangedCallback((evt) => {
                LabelViewModel.Visibility = evt.newValue;
                EvtLabelPropertyEdited.Invoke();
            });

            deleteButton.clicked += () => { EvtDeleteClicked.Invoke(); };

            nameTextField.RegisterValueChangedCallback((evt) => {
                LabelViewModel.Text = evt.newValue;
                EvtLabelPropertyEdited.Invoke();
            });

            // Focusing the name field asks the model to show its label text; unlike the other
            // callbacks, this raises no event.
            nameTextField.RegisterCallback<FocusInEvent>((_) => {
                LabelViewModel.ShowLabelText();
            });
        }

        public override void Display(in object obj)
        {
            if(obj is LabelViewModel labelViewModel)
            {
                // The without-notify setters keep the change callbacks from firing, so refreshing
                // the row neither writes back to the model nor raises EvtLabelPropertyEdited.
                nameTextField.SetDefaultStringWithoutNotify(labelViewModel.Text);
                displayToggle.SetValueWithoutNotify(labelViewModel.Visibility);
            }
        }

        internal void FocusTextField()
        {
            // EvtOnFocused fires after the focus request and carries this row's root element.
            nameTextField.FocusTextElement(true);
            EvtOnFocused.Invoke(RootVisualElement);
        }
    }
}
