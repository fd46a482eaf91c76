using System;
using Dravinor.UIComponent;
using UnityEngine.UIElements;

namespace Dravinor.Views
{
    /// <summary>
    /// The licence agreement (EULA) dialog of the gallery. It stays up until the user ticks the
    /// agreement and accepts; declining asks to quit the application and leaves the dialog up.
    /// The licence can be downloaded from the dialog.
    /// </summary>
    public class LicensePanelView : View
    {
        private const string LICENSE_PANEL = "LicensePanel";
        private const string DOWNLOAD_LICENSE_BUTTON = "license-download-button";
        private const string AGREEMENT_TOGGLE = "license-agreement-toggle";
        private const string AGREEMENT_TOGGLE_CLASS_NAME = "custom-label__toggle";

        private Dialog licensePanel;
        private CustomButton downloadLicenseButton;

        public event Action AgreeToLicense = () => { };
        public event Action QuitApplication = () => { };
        public event Action DownloadLicense = () => { };

        public LicensePanelView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null) : base(uiDocument, rootVisualElementId, viewId)
        {
        }

        public LicensePanelView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId)
        {
        }

        public LicensePanelView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset, viewId)
        {
        }

        protected override void Init()
        {
            licensePanel = RootVisualElement.Q<Dialog>(LICENSE_PANEL);
            downloadLicenseButton = RootVisualElement.Q<CustomButton>(DOWNLOAD_LICENSE_BUTTON);

            // The agreement variant brings the "I have read" toggle and the Accept and Decline
            // buttons; Accept stays disabled until the toggle is ticked. There is no way around
            // the dialog, so its close button is hidden and it is modal.
            licensePanel.Variant = Dialog.Variants.Agreement;
            licensePanel.HideCloseButton = true;
            licensePanel.IsModal = true;
            var agreementToggle = licensePanel.Q<Toggle>(className: AGREEMENT_TOGGLE_CLASS_NAME);
            if (agreementToggle != null)
                agreementToggle.name = AGREEMENT_TOGGLE;

            licensePanel.Hide();
        }

        protected override void RegisterCallbacks()
        {
            downloadLicenseButton.Button.clicked += () => DownloadLicense();
        }

        public override void Display(in object obj)
        {
        }

        public void ShowPanel()
        {
            // The dialog drops its response handler after each answer, so it is set on each show.
            licensePanel.EvtOnUserResponded = OnUserResponded;
            licensePanel.ShowAndFocus();
        }

        public void HidePanel()
        {
            licensePanel.Hide();
        }

        private void OnUserResponded(bool agreed)
        {
            if (agreed)
            {
                HidePanel();
                AgreeToLicense();
            }
            else
            {
                // The licence stays in force: the quit may be cancelled (for example while
                // uploads run), and then the dialog must still be answered.
                QuitApplication();
                ShowPanel();
            }
        }
    }
}
