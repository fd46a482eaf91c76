using System;
using UnityEngine.UIElements;
using Dravinor.UIComponent;

/*
 * title-bar > title text + close button
 * body container > message label 
 * button bar > realtime instantiated yes and no buttons
 */

namespace Dravinor.UIComponent
{
    /// <summary>
    /// A custom dialog UI element for displaying messages with customizable variants, buttons, and modal behavior.
    /// </summary>
    [UxmlElement]
    public partial class Dialog : VisualElement
    {
        public static readonly string UssClassName = "dialog";
        private static readonly string modalClassName = UssClassName + "--modal";

        private static readonly string titleBarClassName = UssClassName + "__tittle-bar";
        private static readonly string closeButtonClassName = titleBarClassName + "__close-button";
        private static readonly string titleClassName = titleBarClassName + "__title-text";

        private static readonly string bodyClassName = UssClassName + "__body";
        private static readonly string messageClassName = bodyClassName + "__message-label";

        private static readonly string buttonBarClassName = UssClassName + "__button-bar";
        private static readonly string buttonClassName = buttonBarClassName + "-button";

        private const string CLOSE_BUTTON_ICON_PATH = "UI/Icons/Actions/close";
        private const string CLOSE_BUTTON = "CloseButton";
        private const string WARNING_ICON_PATH = "UI/Icons/Alert/alert_error_icon";
        private const string ERROR_ICON_PATH = "UI/Icons/Alert/alert_error_icon";
        private const string INFO_ICON_PATH = "UI/Icons/Shapes/info-circle_1";


        private const string YES_BUTTON = "YesButton";
        private const string NO_BUTTON = "NoButton";
        private const string DIALOG_BOX_NAME = "DialogBox";
        private const string BACKGROUND_NAME = "Background";

        private const string AGREEMENT_TOGGLE_TEXT = "I have read the terms in the agreement.";
        private readonly VisualElement dialogBox;
        private readonly VisualElement background;

        private readonly VisualElement titleBar;
        private readonly CustomLabel titleLabel;
        private readonly CustomButton closeButton;
        private readonly ScrollView bodyContainer;
        private readonly CustomLabel messageLabel;

        private readonly VisualElement buttonBar;

        private bool hideCloseButton;
        private ScrollViewMode scrollViewMode;
        private bool isModal;
        private string title;
        private string titleIconPath;
        private string message;
        private string messageIconPath;
        private string yesIconPath;
        private string noIconPath;
        private int maxWidth;
        private int maxHeight;
        private int primaryDimension;
        private Variants variant;

        /// <summary>
        /// Gets or sets a value indicating whether the close button is hidden.
        /// </summary>
        [UxmlAttribute]
        public bool HideCloseButton
        {
            get => hideCloseButton;

            set
            {
                // The setter only acts when the value changes. A dialog built with the default
                // false never calls SetVisible on the close button.
                if (hideCloseButton != value)
                {
                    hideCloseButton = value;
                    closeButton.SetVisible(!value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the size variant of the title text.
        /// </summary>
        [UxmlAttribute]
        public CustomLabel.Variants TitleSize
        {
            get => titleSize;

            set
            {
                if (titleSize != value)
                {
                    titleSize = value;
                    titleLabel.Variant = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the mode of the scroll view (Horizontal or Vertical).
        /// </summary>
        [UxmlAttribute]
        public ScrollViewMode ScrollViewMode
        {
            get => scrollViewMode;

            set
            {
                // This setter reapplies the mode even when the value is the same.
                scrollViewMode = value;
                UpdateScrollViewMode(value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the dialog is modal.
        /// </summary>
        [UxmlAttribute]
        public bool IsModal
        {
            get => isModal;

            set
            {
                // SetModal runs only on a change. The background's visibility is left as built
                // until IsModal is first set to true.
                if (isModal != value)
                {
                    isModal = value;
                    SetModal(value);
                }
            }
        }


        /// <summary>
        /// Gets or sets the title of the dialog.
        /// </summary>
        [UxmlAttribute]
        public string Title
        {
            get => title;

            set
            {
                if (title != value)
                {
                    title = value;
                    UpdateTitle(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the icon path for the dialog's title.
        /// </summary>
        [UxmlAttribute]
        public string TitleIconPath
        {
            get => titleIconPath;

            set
            {
                if (titleIconPath != value)
                {
                    titleIconPath = value;
                    UpdateTitleIconPath(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the message displayed in the dialog.
        /// </summary>
        [UxmlAttribute]
        public string Message
        {
            get => message;

            set
            {
                if (message != value)
                {
                    message = value;
                    UpdateMessage(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the MessageIconPath.
        /// </summary>
        [UxmlAttribute]
        public string MessageIconPath
        {
            get => messageIconPath;

            set
            {
                if (messageIconPath != value)
                {
                    messageIconPath = value;
                    UpdateMessageIconPath(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the YesIconPath.
        /// </summary>
        [UxmlAttribute]
        public string YesIconPath
        {
            get => yesIconPath;

            set
            {
                if (yesIconPath != value)
                {
                    yesIconPath = value;
                    // This changes the current Yes button. The button is rebuilt whenever the
                    // variant changes, and the icon is then reapplied.
                    UpdateYesIconPath(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the NoIconPath.
        /// </summary>
        [UxmlAttribute]
        public string NoIconPath
        {
            get => noIconPath;

            set
            {
                if (noIconPath != value)
                {
                    noIconPath = value;
                    // This changes the current No button. The button is rebuilt whenever the
                    // variant changes, and the icon is then reapplied.
                    UpdateNoIconPath(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum width of the dialog box.
        /// </summary>
        [UxmlAttribute]
        public int MaxWidth
        {
            get => maxWidth;

            set
            {
                if (maxWidth != value)
                {
                    maxWidth = value;
                    SetMaxWidth(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum height of the dialog box.
        /// </summary>
        [UxmlAttribute]
        public int MaxHeight
        {
            get => maxHeight;

            set
            {
                if (maxHeight != value)
                {
                    maxHeight = value;
                    SetMaxHeight(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the primary dimension for sizing (Width or Height).
        /// </summary>
        [UxmlAttribute]
        public int PrimaryDimension
        {
            get => primaryDimension;

            set
            {
                // This setter resizes even when the value is the same, so setting it again after a
                // mode change applies the size to the new axis.
                primaryDimension = value;
                UpdatePrimaryDimension(value);
            }
        }

        /// <summary>
        /// Gets or sets the variant of the dialog (e.g., Info, Warning, Error, etc.).
        /// </summary>
        [UxmlAttribute]
        public Variants Variant
        {
            get => variant;

            set
            {
                // The first assignment of Default never builds buttons, because the field already
                // holds Default. The button bar then stays empty.
                if (variant != value)
                {
                    variant = value;
                    UpdateVariant(value);
                }
            }
        }



        /// <summary>
        /// Gets the container that holds the dialog's body content.
        /// </summary>
        public override VisualElement contentContainer => bodyContainer;

        private CustomButton yesButton = new ();

        private CustomButton noButton = new();

        /// <summary>
        /// Event triggered when the user responds (Yes or No).
        /// </summary>
        public Action<bool> EvtOnUserResponded  = (a) => 
            {

            } ;

        /// <summary>
        /// This matches the Variant the constructor gives titleLabel, so setting Headline3 at the
        /// start counts as no change.
        /// </summary>
        private CustomLabel.Variants titleSize = CustomLabel.Variants.Headline3;




        /// <summary>
        /// These are bit flags so one variant can ask for one negative and one positive button
        /// together.
        /// </summary>
        [System.Flags]
        public enum ButtonsFlag
        {
            None = 0,
            Cancel = 1 << 0,
            No = 1 << 1,
            Yes = 1 << 2,
            OK = 1 << 3,
            Accept = 1 << 4,
            Decline = 1 << 5,

        }

        /// <summary>
        /// Constructs a new instance of the <see cref="Dialog"/> class.
        /// </summary>
        public Dialog()
        {
            AddToClassList(UssClassName);

            background = new VisualElement
            {
                name = BACKGROUND_NAME
            };

            dialogBox = new VisualElement()
            {
                name = DIALOG_BOX_NAME,
            };

            titleBar = new VisualElement();
            titleBar.AddToClassList(titleBarClassName);

            titleLabel = new CustomLabel { Variant = CustomLabel.Variants.Headline3 };
            titleLabel.AddToClassList(titleClassName);

            closeButton = new CustomButton()
            {
                IconPath = CLOSE_BUTTON_ICON_PATH,
                Variant = CustomButton.ButtonVariants.GHOST,
                Text = string.Empty
            };
            closeButton.AddToClassList(closeButtonClassName);
            closeButton.name = CLOSE_BUTTON;

            // The field still holds its default value here, because UXML attributes are applied
            // after construction. The ScrollViewMode setter then changes the mode.
            bodyContainer = new ScrollView(scrollViewMode);
            bodyContainer.AddToClassList(bodyClassName);

            messageLabel = new CustomLabel
            {
                Variant = CustomLabel.Variants.Body2
            };
            messageLabel.AddToClassList(messageClassName);

            buttonBar = new VisualElement();
            buttonBar.AddToClassList(buttonBarClassName);

            // Add elements to title bar
            titleBar.Add(titleLabel);
            titleBar.Add(closeButton);

            // Add elements to body container
            bodyContainer.Add(messageLabel);

            // Add elements to dialog box
            dialogBox.Add(titleBar);
            dialogBox.Add(bodyContainer);
            dialogBox.Add(buttonBar);

            // The background is added before the dialog box so that it draws behind it.
            hierarchy.Add(background);
            hierarchy.Add(dialogBox);

            RegisterCallbacks();

        }

        private void RegisterCallbacks()
        {
            // Pressing the close button counts as a decline: it hides the dialog, reports false,
            // then clears the handler. Because EvtOnUserResponded is set to null after one
            // response, a caller has to subscribe again before each prompt, or later responses
            // reach no one.
            closeButton.Button.clicked += () => {this.Hide(); EvtOnUserResponded?.Invoke(false); EvtOnUserResponded = null;};

        }

        public void PromptWithMessage(string message)
        {
            this.Message = message;
            this.Show();
            // The first child of the button bar, the negative button when there is one, takes
            // focus so the keyboard can act on the dialog right away. When the bar is empty, as
            // with Default, nothing takes focus.
            if (buttonBar.childCount > 0)
                buttonBar.ElementAt(0).Focus();
        }

        /// <summary>
        /// Updates the dialog's variant and associated UI components.
        /// </summary>
        /// <param name="newVariant">New Variant</param>
        private void UpdateVariant(Variants newVariant)
        {

            // The agreement checkbox label goes in just before the last child of the dialog box,
            // which is the button bar, so it sits between the body and the buttons. A new label is
            // inserted each time the variant becomes Agreement, and labels from earlier switches
            // are not removed.
            if (newVariant == Variants.Agreement)
            {
                var label = new CustomLabel
                {
                    IncludeToggle = true,
                    Text = AGREEMENT_TOGGLE_TEXT,
                    Variant = CustomLabel.Variants.Body2,
                    IconPath = string.Empty
                };

                dialogBox.Insert(dialogBox.childCount - 1, label);
                // Accept is enabled only while the agreement box is ticked. This handler uses the
                // yesButton field at the moment the toggle changes. SetButtonStyles runs on the
                // next line and replaces that field, so the handler reaches the newly created
                // Accept button.
                label.EvtToggleValueChanged += value => yesButton.SetEnabled(value);
            }
            // The buttons have to exist before the title icon is set and before YesIconPath or
            // NoIconPath are reapplied. An icon path set earlier went to the button that
            // SetButtonStyles has now discarded.
            SetButtonStyles(GetButtonFlagFromVariant(newVariant));
            UpdateYesIconPath(yesIconPath ?? string.Empty);
            UpdateNoIconPath(noIconPath ?? string.Empty);
            UpdateTitleIconFromVariant(newVariant);
        }

        private void SetModal(bool isModal)
        {
            if (isModal)
            {
                background.Show();
                AddToClassList(modalClassName);
            }
            else
            {
                background.Hide();
                RemoveFromClassList(modalClassName);
            }
        }

        //Sets button depending on passed dialog variant flag
        private void SetButtonStyles(ButtonsFlag buttonsFlag)
        {
            // Every variant change rebuilds the buttons from nothing. The new buttons do not get
            // icons from YesIconPath or NoIconPath, because each one is created with an empty
            // IconPath.
            buttonBar.Clear();
            if (buttonsFlag == ButtonsFlag.None) return;

            // At most one negative button appears, checked in the order Cancel, then No, then
            // Decline. At most one positive button follows, in the order Yes, then OK, then
            // Accept. So for Warning, Cancel | OK gives Cancel on the left and OK on the right.
            if (buttonsFlag.HasFlag(ButtonsFlag.Cancel))
            {
                noButton = new CustomButton
                {
                    Text = ButtonsFlag.Cancel.ToString(),
                    Variant = CustomButton.ButtonVariants.DESTRUCTIVE,
                    IconPath = string.Empty
                };
                buttonBar.Add(noButton);
                noButton.name = NO_BUTTON;
                noButton.Button.clicked += () => { this.Hide(); EvtOnUserResponded?.Invoke(false); EvtOnUserResponded = null; };

            }
            else if (buttonsFlag.HasFlag(ButtonsFlag.No))
            {
                noButton = new CustomButton
                {
                    Text = ButtonsFlag.No.ToString(),
                    Variant = CustomButton.ButtonVariants.DESTRUCTIVE,
                    IconPath = string.Empty
                };
                buttonBar.Add(noButton);
                noButton.name = NO_BUTTON;
                noButton.Button.clicked += () => { this.Hide(); EvtOnUserResponded?.Invoke(false); EvtOnUserResponded = null; };

            }
            else if (buttonsFlag.HasFlag(ButtonsFlag.Decline))
            {
                noButton = new CustomButton
                {
                    Text = $"I {ButtonsFlag.Decline}",
                    Variant = CustomButton.ButtonVariants.DESTRUCTIVE,
                    IconPath = string.Empty
                };
                buttonBar.Add(noButton);
                noButton.name = NO_BUTTON;
                noButton.Button.clicked += () => { this.Hide(); EvtOnUserResponded?.Invoke(false); EvtOnUserResponded = null; };
            }

            if (buttonsFlag.HasFlag(ButtonsFlag.Yes))
            {

                yesButton = new CustomButton
                {
                    Text = ButtonsFlag.Yes.ToString(),
                    Variant = CustomButton.ButtonVariants.SECONDARY,
                    IconPath = string.Empty
                };
                buttonBar.Add(yesButton);
                yesButton.name = YES_BUTTON;
                yesButton.Button.clicked += () => { this.Hide(); EvtOnUserResponded?.Invoke(true); EvtOnUserResponded = null; };


            }
            else if (buttonsFlag.HasFlag(ButtonsFlag.OK))
            {
                yesButton = new CustomButton
                {
                    Text = ButtonsFlag.OK.ToString(),
                    Variant = CustomButton.ButtonVariants.SECONDARY,
                    IconPath = string.Empty
                };
                buttonBar.Add(yesButton);
                yesButton.name = YES_BUTTON;
                yesButton.Button.clicked += () => { this.Hide(); EvtOnUserResponded?.Invoke(true); EvtOnUserResponded = null; };

            }

            else if (buttonsFlag.HasFlag(ButtonsFlag.Accept))
            {
                yesButton = new CustomButton
                {
                    Text = $"I {ButtonsFlag.Accept}",
                    Variant = CustomButton.ButtonVariants.SECONDARY,
                    IconPath = string.Empty
                };
                buttonBar.Add(yesButton);
                yesButton.name = YES_BUTTON;
                // Accept starts disabled and is enabled only by the agreement toggle's handler.
                yesButton.SetEnabled(false);
                yesButton.Button.clicked += () => { this.Hide(); EvtOnUserResponded?.Invoke(true); EvtOnUserResponded = null; };



            }
            // When a flag set has no positive or no negative button, the field still holds the
            // button built earlier, or the one from the field initializer. That button gets the
            // class but is not in the bar.
            yesButton.AddToClassList(buttonClassName);
            noButton.AddToClassList(buttonClassName);
        }

        /// <summary>
        /// Gets the corresponding button flags based on the dialog's variant.
        /// </summary>
        /// <param name="variant"></param>
        /// <returns> Corresponding button flags from Variant</returns>
        public static ButtonsFlag GetButtonFlagFromVariant(Variants variant)
        {
            switch (variant)
            {
                case Variants.Default:
                    return ButtonsFlag.None;
                case Variants.Info:
                    return ButtonsFlag.OK;
                case Variants.Warning:
                case Variants.Error:
                    return ButtonsFlag.Cancel | ButtonsFlag.OK;
                case Variants.Question:
                    return ButtonsFlag.No | ButtonsFlag.Yes;
                case Variants.Agreement:
                    return ButtonsFlag.Accept | ButtonsFlag.Decline;
                // Values outside the enum get no buttons, the same as Default.
                default:
                    return ButtonsFlag.None;
            }
        }

        /// <summary>
        /// Updates the title of the dialog.
        /// </summary>
        /// <param name="newTitle">New title to be set</param>
        private void UpdateTitle(string newTitle) => titleLabel.Text = newTitle;

        /// <summary>
        /// Updates the icon path of the dialog's title.
        /// </summary>
        /// <param name="TitleIconPath">New icon path for the title</param>
        private void UpdateTitleIconPath(string TitleIconPath) => titleLabel.IconPath = TitleIconPath;

        /// <summary>
        /// Updates the message displayed in the dialog.
        /// </summary>
        /// <param name="Message">New message</param>
        private void UpdateMessage(string Message)
        {
            messageLabel.Text = Message;

            // A message that is null, empty or whitespace hides the label so an empty line does
            // not take up space in the body.
            if (string.IsNullOrWhiteSpace(Message))
                messageLabel.Hide();
            else
                messageLabel.Show();
        }

        private void UpdateMessageIconPath(string MessageIconPath) => messageLabel.IconPath = MessageIconPath;

        /// <summary>
        /// Updates the icon path displayed on the yes button.
        /// </summary>
        /// <param name="YesIconPath">Icon path</param>
        private void UpdateYesIconPath(string YesIconPath) => yesButton.IconPath = YesIconPath;

        /// <summary>
        /// Updates the icon path displayed on the No button.
        /// </summary>
        /// <param name="NoIconPath">Icon path to be set</param>
        private void UpdateNoIconPath(string NoIconPath) => noButton.IconPath = NoIconPath;

        /// <summary>
        /// Sets the maximum width of the dialog.
        /// </summary>
        /// <param name="value">Max Width Value</param>
        private void SetMaxWidth(int value)
        {
            // A value of zero or less removes the limit, so the size comes from the stylesheet or
            // the content.
            if (value <= 0)
            {
                dialogBox.style.maxWidth = StyleKeyword.None;
                return;
            }
            dialogBox.style.maxWidth = value;
        }

        /// <summary>
        /// Sets the maximum height of the dialog.
        /// </summary>
        /// <param name="value">Max Height Value</param>
        private void SetMaxHeight(int value)
        {
            if (value <= 0)
            {
                dialogBox.style.maxHeight = StyleKeyword.None;
                return;
            }
            dialogBox.style.maxHeight = value;
        }

        /// <summary>
        /// Updates the primary dimension(width or height) of the dialog contents based on the value and scroll view mode.
        /// </summary>
        private void UpdatePrimaryDimension(int value)
        {
            // A value of zero or less resets the axis to auto, with no fixed size.
            if (value > 0)
            {
                // This uses the current mode, so ScrollViewMode has to be set before
                // PrimaryDimension. If the mode changes afterwards, the size set earlier stays on
                // the other axis.
                switch (ScrollViewMode)
                {
                    case ScrollViewMode.Horizontal:
                        bodyContainer.style.width = value;
                        break;
                    case ScrollViewMode.Vertical:
                        bodyContainer.style.height = value;
                        break;
                }
            }
            else
            {
                switch (ScrollViewMode)
                {
                    case ScrollViewMode.Horizontal:
                        bodyContainer.style.width = StyleKeyword.Auto;
                        break;
                    case ScrollViewMode.Vertical:
                        bodyContainer.style.height = StyleKeyword.Auto;
                        break;
                }
            }
        }

        /// <summary>
        /// Updates the mode for the body of the dialog to use with vertical and horizontal scroll view.
        /// </summary>
        /// <param name="value">ScrollViewMode</param>
        private void UpdateScrollViewMode(ScrollViewMode value)
        {
            bodyContainer.mode = value;

            switch (value)
            {
                // Only the cross-axis scroller is hidden. A scroller hidden for an earlier mode is
                // not shown again when the mode switches.
                case ScrollViewMode.Vertical:
                    bodyContainer.horizontalScrollerVisibility = ScrollerVisibility.Hidden;
                    break;
                case ScrollViewMode.Horizontal:
                    bodyContainer.verticalScrollerVisibility = ScrollerVisibility.Hidden;
                    break;
            }
        }

        /// <summary>
        /// Updates the title icon of the dialog based on the provided variant.
        /// </summary>
        /// <param name="variant">Variant</param>
        private void UpdateTitleIconFromVariant(Variants variant)
        {
            // The custom TitleIconPath is restored first, and the variant icon then overrides it
            // for Info, Warning and Error. Default, Question and Agreement keep the custom icon.
            UpdateTitleIconPath(titleIconPath);

            switch (variant)
            {
                case Variants.Info:
                    UpdateTitleIconPath(INFO_ICON_PATH);
                    break;
                case Variants.Warning:
                    UpdateTitleIconPath(WARNING_ICON_PATH);
                    break;
                case Variants.Error:
                    UpdateTitleIconPath(ERROR_ICON_PATH);
                    break;
            }
        }

        /// <summary>
        /// Defines the possible variants of the dialog.
        /// </summary>
        public enum Variants
        {
            Default,
            Info,
            Warning,
            Error,
            Question,
            Agreement
        }
    }
}
