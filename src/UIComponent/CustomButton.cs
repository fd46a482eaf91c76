/*
 * Builds a reusable UI Toolkit button for UXML that wraps an inner Button with an optional leading
 * icon, a text label, a spacer, an optional suffix icon button and a frame-animated loading
 * indicator. Each UXML attribute setter stores its value in a backing field and then calls an
 * Update method that changes the children or the USS classes of the inner Button. Child elements
 * are created in the constructor before any attribute is applied, so setters can rely on them
 * existing. Loading, Enable and IsCollapsed share state: loading disables the button temporarily
 * and afterwards restores the stored Enable value.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.UIComponent
{
    [UxmlElement]
    internal partial class CustomButton : VisualElement, ICollapsible
    {
        /// <summary>
        /// Class names follow a block/element/modifier pattern: the block is "custom-button", "__"
        /// marks a child element and "--" marks a state or variant, for example
        /// "custom-button__icon--suffix".
        /// </summary>
        public static readonly string UssClassName = "custom-button";
        private static readonly string buttonCollapsedClassName = UssClassName + "--collapsed";
        private static readonly string buttonClassName = UssClassName + "__button";
        private static readonly string buttonLabelClassName = UssClassName + "__label";
        private static readonly string buttonIconClassName = UssClassName + "__icon";
        private static readonly string suffixIconClassName = UssClassName + "__icon--suffix";
        private static readonly string suffixButtonClassName = UssClassName + "__button--suffix";
        private static readonly string suffixButtonIconContainerClassName = UssClassName + "__container--suffix";
        private static readonly string spacerClassName = UssClassName + "__spacer";
        private static readonly string buttonLoaderClassName = UssClassName + "__loader";
        private static readonly string buttonLoaderSpinningClassName = buttonLoaderClassName + "--spinning";

        /// <summary>
        /// Variant modifiers go on the inner Button, not on this outer element; UpdateVariant
        /// applies at most one of them at a time.
        /// </summary>
        private static readonly string buttonVariantDefaultClassName = buttonClassName + "--default";
        private static readonly string buttonVariantDestructiveClassName = buttonClassName + "--destructive";
        private static readonly string buttonVariantOutlineClassName = buttonClassName + "--outline";
        private static readonly string buttonVariantSecondaryClassName = buttonClassName + "--secondary";
        private static readonly string buttonVariantGhostClassName = buttonClassName + "--ghost";
        private static readonly string buttonVariantLinkClassName = buttonClassName + "--link";

        public const string DEFAULT_BUTTON_ID = "button-app";
        private const string DEFAULT_LOADING_ICON_PATH = "UI/Icons/Actions/loader";

        private const Icon.Variants DEFAULT_ICON_SIZE = Icon.Variants.Medium;
        private const CustomLabel.Variants DEFAULT_TEXT_SIZE = CustomLabel.Variants.Medium;
        private const string ALIGN_SELF_CENTER_CLASS_NAME = "align-self--center";

        /// <summary>
        /// Text size classes for the Label, chosen from the icon size in UpdateLabelVariant rather
        /// than from TextSize.
        /// </summary>
        private static string mediumTextClassName = UssClassName + "--medium";
        private static string smallTextClassName = UssClassName + "--small";
        private static string xsmalTextClassName = UssClassName + "--xsmall";

        /// <summary>
        /// The loading animation cycles through 33 USS classes, one every 30 ms, so one full loop
        /// takes about 990 ms.
        /// </summary>
        private readonly int TOTAL_FRAME = 33;
        private readonly int FRAME_DURATION_MS = 30;

        /// <summary>
        /// Holds the requested enabled state apart from the Button's live state, so that Loading
        /// can disable the button temporarily and then restore this value.
        /// </summary>
        private bool enable = true;

        /// <summary>
        /// Repeating scheduler item that advances the loading frame; it is created paused and is
        /// resumed only while Loading is true.
        /// </summary>
        private IVisualElementScheduledItem LoadingButtonProgress;
        /// <summary>
        /// Gap element between icon and label, shown only when both an icon (or the loader) and the
        /// label are visible.
        /// </summary>
        private readonly VisualElement spacer;

        private Icon.Variants iconSize;
        private Icon.Variants suffixIconSize;
        private Color iconColor;
        private bool loading = false;
        private string height;
        private string width;
        private string id;
        private string iconPath;
        private string suffixIconPath;
        private string text;
        private CustomLabel.Variants textSize;
        private ButtonVariants variant;
        private bool isCollapsed;

        /// <summary>
        /// NONE is the zero value, so the variant field starts as NONE; with NONE, UpdateVariant
        /// leaves only the base "__button" class on the inner Button.
        /// </summary>
        public enum ButtonVariants
        {
            NONE,
            DEFAULT,
            DESTRUCTIVE,
            OUTLINE,
            SECONDARY,
            GHOST,
            LINK
        }

        /// <summary>
        /// The inner element that receives clicks and carries the variant classes; this outer
        /// element is only a container with the block and collapsed classes.
        /// </summary>
        public Button Button { get; private set; }
        public Icon IconButton { get; private set; }
        private Icon SuffixIcon { get; set; }
        private VisualElement SuffixContainer { get; set; }
        public Button SuffixIconButton { get; private set; }
        public VisualElement LoadingButtonIcon { get; private set; }
        public CustomLabel Label { get; private set; }

        [UxmlAttribute]
        public Icon.Variants IconSize
        {
            get => iconSize;
            set
            {
                // IconSize also drives the label's size class, so changing the icon size can
                // change the text size class even when TextSize is unchanged.
                if (value != iconSize)
                {
                    iconSize = value;
                    IconButton.Variant = value;
                    UpdateLabelVariant(value);
                }
            }
        }

        [UxmlAttribute]
        public Icon.Variants SuffixIconSize
        {
            get => suffixIconSize;
            set
            {
                if (value != suffixIconSize)
                {
                    suffixIconSize = value;
                    SuffixIcon.Variant = value;
                }
            }
        }

        [UxmlAttribute]
        public Color IconColor
        {
            get => iconColor;
            set
            {
                if (value != iconColor)
                {
                    iconColor = value;
                    IconButton.IconColor = value;
                }
            }
        }

        [UxmlAttribute]
        public bool Enable
        {
            get => enable;
            set
            {
                if (value != enable)
                {
                    enable = value;
                    UpdateEnable();
                }
            }
        }

        /// <summary>
        /// The setter has no equality check, so assigning true again resumes the animation and
        /// reschedules the delayed show.
        /// </summary>
        [UxmlAttribute]
        public bool Loading
        {
            set
            {
                loading = value;
                UpdateLoading();
            }
            get
            {
                return loading;
            }
        }

        [UxmlAttribute]
        public string Height
        {
            set
            {
                height = value;
                UpdateHeight();
            }
            get
            {
                return height;
            }
        }

        [UxmlAttribute]
        public string Width
        {
            set
            {
                width = value;
                UpdateWidth();
            }
            get
            {
                return width;
            }
        }

        [UxmlAttribute]
        public string Id
        {
            set
            {
                id = value;
                UpdateButtonName();
            }
            get
            {
                return id;
            }
        }

        /// <summary>
        /// The texture is reloaded on every assignment, even when the path is unchanged, and spacer
        /// visibility and variant classes are then recomputed.
        /// </summary>
        [UxmlAttribute]
        public string IconPath
        {
            set
            {
                if (iconPath != value)
                {
                    iconPath = value;
                }
                UpdateIcon();
                UpdateSpacerVisibility();
            }
            get
            {
                return iconPath;
            }
        }

        [UxmlAttribute]
        public string SuffixIconPath
        {
            set
            {
                if (suffixIconPath != value)
                {
                    suffixIconPath = value;
                }
                UpdateSuffixIcon();
            }
            get
            {
                return suffixIconPath;
            }
        }

        [UxmlAttribute]
        public string Text
        {
            set
            {
                // Text starts as null, so an initial assignment of an empty string still counts as
                // a change and hides the label.
                if (text != value)
                {
                    text = value;
                    UpdateText();
                    UpdateSpacerVisibility();
                }
            }
            get
            {
                return text;
            }
        }

        [UxmlAttribute]
        public CustomLabel.Variants TextSize
        {
            set
            {
                if (textSize != value)
                {
                    textSize = value;
                    Label.Variant = value;
                }
            }
            get
            {
                return textSize;
            }
        }

        [UxmlAttribute]
        public ButtonVariants Variant
        {
            set
            {
                if(variant != value)
                {
                    variant = value;
                    UpdateVariant();
                }
            }
            get
            {
                return variant;
            }
        }

        [UxmlAttribute("is-collapsed")]
        public bool IsCollapsed
        {
            set
            {
                if (isCollapsed != value)
                {
                    isCollapsed = value;
                    Label.SetVisible(!value);
                    // Collapsing always hides the spacer; expanding shows it again only when the
                    // label has text and an icon path is set, and otherwise leaves it as it was.
                    if (value)
                    {
                        spacer.SetVisible(false);
                    }
                    else if(!string.IsNullOrEmpty(Label.Text) && !string.IsNullOrEmpty(iconPath))
                    {
                        spacer.SetVisible(true);
                    }
                    // The alignment and collapsed classes go on this outer element, not on the
                    // inner Button.
                    EnableInClassList(ALIGN_SELF_CENTER_CLASS_NAME, value);
                    EnableInClassList(buttonCollapsedClassName, value);
                    SuffixContainer.SetVisible(!isCollapsed);
                }
            }
            get
            {
                return isCollapsed;
            }
        }

        public CustomButton() 
        {
            // Construction order matters: the label, icon and spacer must exist before Variant is
            // assigned and before any UXML attribute setter runs.
            AddToClassList(UssClassName);

            IconButton = new Icon {
                Variant = Icon.Variants.Medium,
                Path = string.Empty,
                pickingMode = PickingMode.Ignore
            };
            IconButton.AddToClassList(buttonIconClassName);

            Label = new CustomLabel {
                Text = string.Empty,
                Variant = CustomLabel.Variants.Medium,
                IconPath = string.Empty,
                pickingMode = PickingMode.Ignore
            };
            // The label and its inner text element ignore picking, so pointer events fall through
            // to the Button and it receives the clicks.
            Label.Label.pickingMode = PickingMode.Ignore;
            Label.AddToClassList(buttonLabelClassName);

            Button = new Button { name = DEFAULT_BUTTON_ID };
            // This class is cleared again at once, because assigning Variant = DEFAULT differs
            // from the initial NONE and calls UpdateVariant, which runs ClearClassList on the
            // Button.
            Button.AddToClassList(buttonVariantDefaultClassName);

            spacer = new VisualElement();
            spacer.AddToClassList(spacerClassName);

            Button.Add(spacer);
            Button.Add(IconButton);

            Variant = ButtonVariants.DEFAULT;
            Button.Add(IconButton);

            // The loading icon is inserted at index 0, so it is first among the children until
            // UpdateIcon later inserts the leading icon in front of it.
            InitLoadingIcon();
            // Builds the suffix container without attaching it; UpdateSuffixIcon adds it to the
            // Button only when a suffix texture loads.
            InitSuffixIcon();

            Add(Button);
        }


        private void InitSuffixIcon()
        {
            SuffixContainer = new VisualElement();
            SuffixContainer.AddToClassList(suffixButtonIconContainerClassName);

            // Unlike the leading icon and label, the suffix button and its icon take pointer
            // events, so they can be clicked separately from the main Button.
            SuffixIconButton = new Button
            {
                pickingMode = PickingMode.Position
            };

            SuffixIcon = new Icon
            {
                Variant = Icon.Variants.Medium,
                Path = string.Empty,
                pickingMode = PickingMode.Position
            };
            SuffixIcon.AddToClassList(suffixIconClassName);

            SuffixIconButton.AddToClassList(suffixButtonClassName);
            SuffixContainer.Add(SuffixIconButton);
            SuffixIconButton.Add(SuffixIcon);
        }

        protected override void HandleEventBubbleUp(EventBase evt)
        {
            base.HandleEventBubbleUp(evt);
            if (evt.eventTypeId == MouseOverEvent.TypeId())
            {
                // Color's default is (0, 0, 0, 0), so the hover tint runs only after IconColor has
                // been set to a non-default value.
                if (iconColor != default)
                {
                    // Brightens each channel by 0.1, for example (0.5, 0.2, 0.2) becomes (0.6,
                    // 0.3, 0.3); the three-argument constructor sets alpha to 1.
                    IconButton.style.unityBackgroundImageTintColor = new Color(iconColor.r + 0.1f,
                        iconColor.g + 0.1f, iconColor.b + 0.1f);
                }
            }
            else if (evt.eventTypeId == MouseOutEvent.TypeId())
            {
                if (iconColor != default)
                {
                    IconButton.style.unityBackgroundImageTintColor = iconColor;
                }
            }
        }

        private void InitLoadingIcon()
        {
            LoadingButtonIcon = new VisualElement() { style = { width = 35f, minWidth = 35f, height = 35f, minHeight = 35f,
                marginRight = 0f, marginLeft = 0f } };
            this.LoadingButtonIcon.Hide();
            LoadingButtonIcon.AddToClassList("animate-loading-button-0");
            // userData holds the frame counter; starting at -1 makes the first tick produce frame
            // 0.
            LoadingButtonIcon.userData = -1;
            LoadingButtonProgress = LoadingButtonIcon.schedule.Execute(() =>
            {
                // The counter grows without bound and the class index wraps with modulo: tick 34
                // gives counter 33, which selects class "animate-loading-button-0".
                var currentFrame = ((int)LoadingButtonIcon.userData + 1);
                LoadingButtonIcon.userData = currentFrame;
                // Clearing all classes removes the previous frame's class, and with it any other
                // class on the loader, before the next frame class is added.
                LoadingButtonIcon.ClearClassList();
                LoadingButtonIcon.AddToClassList($"animate-loading-button-{currentFrame % TOTAL_FRAME}");
            }).Every(FRAME_DURATION_MS);
            LoadingButtonProgress.Pause();
            Button.Insert(0, LoadingButtonIcon);
        }

        private void UpdateSpacerVisibility()
        {
            // The spacer counts the loader as an icon, so it also stays visible during loading
            // when the leading icon is hidden.
            spacer.SetVisible((this.IconButton.IsVisible() || LoadingButtonIcon.IsVisible()) && this.Label.IsVisible());
            // Recomputes the Button's variant classes on every spacer update; because
            // UpdateVariant clears the class list, classes added to the Button elsewhere do not
            // survive this call.
            UpdateVariant();
        }

        private void UpdateText()
        {
            Label.Text = text;
            if (text != string.Empty)
            {
                // The label is kept ahead of the Button's last child; SuffixContainer is attached
                // with Add, so when it was added last, the label lands just before it.
                if (Button.Contains(SuffixContainer))
                {
                    Button.Insert(Button.childCount - 1, Label);
                }
                else
                {
                    Button.Add(Label);
                }
                Label.Show();
            }
            else
            {
                Label.Hide();
                // With no text the icon needs no right margin to separate it from a label.
                IconButton.style.marginRight = 0;
            }
        }

        private void UpdateVariant()
        {
            // Clearing first guarantees that only one variant modifier is ever present, whatever
            // the previous variant was.
            Button.ClearClassList();
            Button.AddToClassList(buttonClassName);
            switch (variant)
            {
                case ButtonVariants.DESTRUCTIVE:
                    Button.AddToClassList(buttonVariantDestructiveClassName);
                    break;
                case ButtonVariants.OUTLINE:
                    Button.AddToClassList(buttonVariantOutlineClassName);
                    break;
                case ButtonVariants.SECONDARY:
                    Button.AddToClassList(buttonVariantSecondaryClassName);
                    break;
                case ButtonVariants.GHOST:
                    Button.AddToClassList(buttonVariantGhostClassName);
                    break;
                case ButtonVariants.LINK:
                    Button.AddToClassList(buttonVariantLinkClassName);
                    break;
                case ButtonVariants.DEFAULT:
                    Button.AddToClassList(buttonVariantDefaultClassName);
                    break;
                default:
                    break;
            }
        }

        private void UpdateWidth()
        {
            // Empty, null or "0" mean automatic sizing; any other value must parse as an integer,
            // for example "120" becomes 120 px, and a value such as "50%" makes int.Parse throw a
            // FormatException.
            if (!string.IsNullOrEmpty(width) && width != "0")
            {
                Button.style.width = (float)int.Parse(width);
            }
            else
            {
                Button.style.width = StyleKeyword.Auto;
            }
        }

        private void UpdateEnable()
        {
            Button.SetEnabled(enable);
        }

        private void UpdateLoading()
        {
            if (loading)
            {
                // The icon is hidden only while it is a child of the Button, that is, when its
                // texture last loaded successfully.
                if (Button.Contains(IconButton))
                {
                    IconButton.Hide();
                }
                LoadingButtonProgress.Resume();
                // The loader is shown after a 100 ms delay, while the animation resumes at once.
                LoadingButtonIcon.ShowAfterMiliseconds(100);
                Button.SetEnabled(false);
            }
            else
            {
                if (Button.Contains(IconButton))
                {
                    IconButton.ShowAfterMiliseconds(100);
                }
                this.LoadingButtonIcon.Hide();
                LoadingButtonProgress.Pause();
                // Turning loading off restores the state that Enable holds.
                Button.SetEnabled(enable);
            }
        }

        private void UpdateHeight()
        {
            if (!string.IsNullOrEmpty(height) && height != "0")
            {
                Button.style.height = (float)int.Parse(height);
            }
            else
            {
                Button.style.height = StyleKeyword.Auto;
            }
        }

        private void UpdateButtonName()
        {
            // An empty or null id leaves the current name, which starts as DEFAULT_BUTTON_ID.
            if (!string.IsNullOrEmpty(id))
            {
                Button.name = id;
            }
        }

        private void UpdateIcon()
        {
            // On success the icon is moved to index 0, ahead of the loader; on failure it is
            // detached, so later Contains checks in UpdateLoading skip it.
            if (IconButton.TrySetIconTexture(iconPath))
            {
                Button.Insert(0, IconButton);
            }
            else
            {
                if (Button.Contains(IconButton))
                {
                    Button.Remove(IconButton);
                }
            }
        }

        private void UpdateSuffixIcon()
        {
            if (SuffixIcon.TrySetIconTexture(suffixIconPath))
            {
                Button.Add(SuffixContainer);
            }
            else
            {
                if (Button.Contains(SuffixContainer))
                {
                    Button.Remove(SuffixContainer);
                }
            }
        }

        /// <summary>
        /// Medium maps to the medium text class and ExtraSmall to the extra-small class; every
        /// other icon size falls to the default case and gets the small class.
        /// </summary>
        private void UpdateLabelVariant(Icon.Variants variant)
        {
            switch (variant)
            {
                case Icon.Variants.Medium:
                    Label.AddToClassList(mediumTextClassName);
                    Label.RemoveFromClassList(smallTextClassName);
                    Label.RemoveFromClassList(xsmalTextClassName);
                    break;
                default:
                    Label.AddToClassList(smallTextClassName);
                    Label.RemoveFromClassList(mediumTextClassName);
                    Label.RemoveFromClassList(xsmalTextClassName);
                    break;
                case Icon.Variants.ExtraSmall:
                    Label.AddToClassList(xsmalTextClassName);
                    Label.RemoveFromClassList(mediumTextClassName);
                    Label.RemoveFromClassList(smallTextClassName);
                    break;
            }
        }

        public void RegisterButtonClickWithConfirmation(Action callback, bool promptWithDialog = true, UiManager.DialogLevel dialogLevel = UiManager.DialogLevel.Warning,
            string title = null, string message = null, Action userChoseNoCallback = null)
        {
            // Each call adds a further handler, so registering twice runs the callback twice per
            // click.
            if (!promptWithDialog)
            {
                Button.clicked += callback;
                return;
            }

            if (string.IsNullOrEmpty(title))
            {
                title = "Confirmation Dialog";
            }

            if (string.IsNullOrEmpty(message))
            {
                // The default message is built from the callback's method name: the regex puts a
                // space before each uppercase run that does not begin a word, so "DeleteItem"
                // gives "Do you want to proceed Delete Item?".
                message = $"Do you want to proceed {Regex.Replace(callback.Method.Name, "(\\B[A-Z]+?(?=[A-Z][^A-Z])|\\B[A-Z]+?(?=[^A-Z]))", " $1")}?";
            }
            // The dialog opens on each click, and the callback runs only when the dialog's result
            // is true; otherwise the optional decline callback runs.
            Button.clicked += () =>
            {
                UiManager.PromptDialogWithMessage(title, message,
                    (bool aggreed) =>
                    {
                        if (aggreed)
                        {
                            callback();
                        }
                        else
                        {
                            userChoseNoCallback?.Invoke();
                        }
                    }, dialogLevel);
            };
        }
    }
}
