/*
 * Shows project details in a popup: title, owner, notes and a list of codes. Init looks up the
 * popup and four text elements, and the setters write to them directly, so Init must have run
 * before any setter. Show opens the popup through ShowAndFocus, and Display ignores its argument.
 */
using Dravinor.UIComponent;
using Dravinor.Views;
using UnityEngine.Events;
using UnityEngine.UIElements;

namespace Dravinor.Views
{
    public class InfoPanelView : View
    {
        private const string INFO_PANEL = "InfoPanel";
        private const string PROJECT_TITLE = "project-title";
        private const string PROJECT_OWNER = "project-owner";
        private const string PROJECT_NOTES = "project-notes";
        private const string PROJECT_IPCCC_CODE = "project-ipccc-code";

        private Popup infoPanelPopup;
        private TextElement projectTitle;
        private TextElement projectOwner;
        private TextElement projectNotes;
        private TextElement projectIPCCCCode;

        public InfoPanelView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null) : base(uiDocument, rootVisualElementId, viewId) { }
        public InfoPanelView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId) { }
        public InfoPanelView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset, viewId) { }

        protected override void Init()
        {
            infoPanelPopup =  RootVisualElement.Q<Popup>(INFO_PANEL);
            projectTitle = RootVisualElement.Q<TextElement>(PROJECT_TITLE);
            projectOwner = RootVisualElement.Q<TextElement>(PROJECT_OWNER);
            projectNotes = RootVisualElement.Q<TextElement>(PROJECT_NOTES);
            projectIPCCCCode = RootVisualElement.Q<TextElement>(PROJECT_IPCCC_CODE);
        }

        protected override void RegisterCallbacks()
        {
            // Not used here.
        }

        public override void Display(in object obj)
        {
            
        }

        /// <summary>
        /// The name setters assign the text as given; only notes and codes treat null specially.
        /// </summary>
        public void SetProjectName(string name)
        {
            projectTitle.text = name;
        }

        public void SetOwnerName(string name)
        {
            projectOwner.text = name;
        }

        public void SetProjectNotes(string notes)
        {
            // A null note clears the text instead of passing null to the element.
            if(notes == null)
            {
                projectNotes.text = "";
                return;
            }

            projectNotes.text = notes;
        }

        public void SetIPCCCCode(string[] code)
        {
            if(code == null)
            {
                projectIPCCCCode.text = "";
                return;
            }
            
            // Codes are joined with a comma and a space, so A and B show as "A, B"; an empty array
            // gives an empty string, the same as null.
            projectIPCCCCode.text = string.Join(", ", code);
        }

        public override void Show()
        {
            infoPanelPopup.ShowAndFocus(0);
        }
    }
}
