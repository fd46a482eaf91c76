/*
 * A UI Toolkit element that shows an optional toggle, an icon and a text label in one row, each
 * configurable from UXML attributes. Property setters store a value and apply it only when it
 * changes: text goes to the inner Label, the icon path and colour go to the Icon, and Variant
 * swaps the label's USS classes and the icon size together. The toggle is created lazily on the
 * first IncludeToggle change. Its value changes are re-raised through EvtToggleValueChanged, and
 * clicks on the label flip it. Empty or whitespace text hides the whole element.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.UIComponent {
    [UxmlElement]
    public class CustomLabel : VisualElement {
        /// <summary>
        /// Root USS class; the element part class names below are derived from it in BEM style.
        /// </summary>
        public static readonly string UssClassName = "custom-label";
        private static readonly string labelCassName = $"{UssClassName}__label";
        private static readonly string iconClassName = $"{UssClassName}__icon";
        private static readonly string toggleClassName = $"{UssClassName}__toggle";
        public enum Variants {
            Default,
            Headline1,
            Headline2,
            Headline3,
            Headline4,
            Body1,
            Body2,
            Subtitle1,
            Subtitle2,
            XSmall,
            Small,
            Medium,
            Large,
            XLarge
        }
        public enum FontWeightVariants {
            Regular,
            Bold,
        }
        private const string italicTextureClassName = "text__style--italic";
        private const string normalTextClassName = "text__style--normal";
        private const string boldTextClassName = "text__style--bold";
        private const string extraLargeTextSizeClassName = "text__size--extra-large";
        private const string largeTextSizeClassName = "text__size--large";
        private const string mediumTextSizeClassName = "text__size--medium";
        private const string smallTextSizeClassName = "text__size--small";
        private const string extraSmallTextSizeClassName = "text__size--extra-small";
        private const string textWhiteClassName = "text--white";
        private const string textGrayClassName = "text--gray";
        private const string xSmallFontSizeClassName = "text__font--xsmall";
        private const string smallFontSizeClassName = "text__font--small";
        private const string mediumFontSizeClassName = "text__font--medium";
        private const string largeFontSizeClassName = "text__font--large";
        private const string xLargeFontSizeClassName = "text__font--xlarge";
        /// <summary>
        /// Created once in the constructor and never replaced, so setters can use it without null
        /// checks.
        /// </summary>
        public readonly Icon IconApp;
        public readonly Label Label;
        /// <summary>
        /// Null until IncludeToggle first changes; after that it is kept and only shown or hidden.
        /// </summary>
        private Toggle toggle;
        private bool includeToggle;
        /// <summary>
        /// Last value passed to Text; the setter compares against this field, not against
        /// Label.text.
        /// </summary>
        private string text;
        private string iconPath;
        private Variants variant;
        private FontWeightVariants fontWeight;
        private Color iconColor;
        private Color textColor;

        /// <summary>
        /// Starts with an empty delegate, so raising it with no subscribers does not throw.
        /// </summary>
        public event Action<bool> EvtToggleValueChanged = delegate { };
        [UxmlAttribute]
        public bool IncludeToggle {
            get => includeToggle;
            // The first change creates the toggle and registers the click handler on the label;
            // later changes only show or hide that toggle.
            set {
                if (includeToggle != value) {
                    includeToggle = value;
                    if (toggle == null) {
                        AddToggle();
                        // The handler checks includeToggle on each click, so hiding the toggle
                        // also makes label clicks do nothing.
                        Label.RegisterCallback<ClickEvent>(_ => {
                            if (!includeToggle) {
                                return;
                            }
                            // Setting toggle.value fires its value-changed callback, which raises
                            // EvtToggleValueChanged with the flipped value.
                            if (toggle.value) {
                                toggle.value = false;
                            }
                            else {
                                toggle.value = true;
                            }
                        });
                    }
                    toggle.style.display = value ? DisplayStyle.Flex : DisplayStyle.None;
                }
            }
        }
        [UxmlAttribute]
        public string Text {
            get => Label.text;
            set {
                if (text != value) {
                    text = value;
                    UpdateText(value);
                }
                // Visibility is re-evaluated on every assignment, even an unchanged one. For
                // example, "  " trims to empty and hides the element, while "Ok" shows it.
                if (text == null || text.Trim() == string.Empty) {
                    this.Hide();
                }
                else {
                    this.Show();
                }
            }
        }
        [UxmlAttribute]
        public string IconPath {
            get => iconPath;
            set {
                if (iconPath != value) {
                    iconPath = value;
                    UpdateIconPath(value);
                }
            }
        }
        [UxmlAttribute]
        public Variants Variant {
            get => variant;
            set {
                if (variant != value) {
                    variant = value;
                    UpdateVariant(value, Label, IconApp);
                }
            }
        }
        [UxmlAttribute]
        public FontWeightVariants FontWeight {
            get => fontWeight;
            set {
                if (fontWeight != value) {
                    fontWeight = value;
                    UpdateFontWeight();
                }
            }
        }
        [UxmlAttribute]
        public Color IconColor {
            get => iconColor;
            set {
                if (iconColor != value) {
                    iconColor = value;
                    UpdateIconColor(value);
                }
            }
        }
        [UxmlAttribute]
        public Color TextColor {
            get => textColor;
            set {
                if (textColor != value) {
                    textColor = value;
                    UpdateTextColor(value);
                }
            }
        }

        /// <summary>
        /// Lower-case alias for Text; writing goes through the Text setter, so it also applies the
        /// hide/show rule.
        /// </summary>
        public string value {
            get => Label.text;
            set => Text = value;
        }

        public CustomLabel() {
            AddToClassList(UssClassName);
            IconApp = new Icon {
                Path = string.Empty
            };
            IconApp.AddToClassList(iconClassName);

            // The text field has not been assigned yet at this point, so Text must be set
            // afterwards to fill the label.
            Label = new Label(text);
            Label.AddToClassList(labelCassName);

            // Child order is icon, then label; AddToggle later inserts the toggle at index 0 ahead
            // of both.
            hierarchy.Add(IconApp);
            hierarchy.Add(Label);
        }
        private void AddToggle() {
            toggle = new Toggle();
            toggle.AddToClassList(toggleClassName);
            // Index 0 places the toggle before the icon and label.
            hierarchy.Insert(0, toggle);
            toggle.RegisterValueChangedCallback(evt => EvtToggleValueChanged(evt.newValue));
        }

        private void UpdateText(string newText) {
            if (Label != null)
                Label.text = newText;
        }

        private void UpdateIconPath(string newPath) {
            if (IconApp == null) {
                IconApp.style.marginRight = 0;
                return;
            }
            // A non-null icon gets a 10px right margin to space it from the label, even when the
            // new path is empty.
            IconApp.style.marginRight = 10;
            IconApp.Path = newPath;
        }

        /// <summary>
        /// Sets an inline style, which overrides any weight class that UpdateVariant adds. Because
        /// fontWeight starts as Regular, nothing is applied until FontWeight first changes.
        /// </summary>
        public void UpdateFontWeight() {
            if (fontWeight == FontWeightVariants.Regular) {
                Label.style.unityFontStyleAndWeight = FontStyle.Normal;
            }
            else if(fontWeight == FontWeightVariants.Bold) {
                Label.style.unityFontStyleAndWeight = FontStyle.Bold;
            }
        }
        /// <summary>
        /// Static so it can restyle any label/icon pair; both arguments may be null, and each one
        /// is skipped when null. For example, Headline2 gives the label the large, bold and white
        /// classes and sets the icon to Medium.
        /// </summary>
        public static void UpdateVariant(Variants variant, VisualElement label = null, Icon icon = null) {
            // Clearing removes every class added earlier, including ones added outside this
            // method, so the variant classes never pile up; the base label class is then re-added.
            label?.ClearClassList();
            label?.AddToClassList(labelCassName);
            // Default has no case, so it leaves only the base label class and does not change the
            // icon's variant.
            switch (variant) {
                case Variants.Headline1:
                    label?.AddToClassList(extraLargeTextSizeClassName);
                    label?.AddToClassList(boldTextClassName);
                    label?.AddToClassList(textWhiteClassName);
                    if (icon != null)
                        icon.Variant = Icon.Variants.Big;
                    break;
                case Variants.Headline2:
                    label?.AddToClassList(largeTextSizeClassName);
                    label?.AddToClassList(boldTextClassName);
                    label?.AddToClassList(textWhiteClassName);
                    if (icon != null)
                        icon.Variant = Icon.Variants.Medium;
                    break;
                case Variants.Headline3:
                    label?.AddToClassList(mediumTextSizeClassName);
                    label?.AddToClassList(boldTextClassName);
                    label?.AddToClassList(textWhiteClassName);
                    if (icon != null)
                        icon.Variant = Icon.Variants.Medium;
                    break;
                case Variants.Headline4:
                    label?.AddToClassList(smallTextSizeClassName);
                    label?.AddToClassList(boldTextClassName);
                    label?.AddToClassList(textWhiteClassName);
                    if (icon != null)
                        icon.Variant = Icon.Variants.Small;
                    break;
                case Variants.Body1:
                    label?.AddToClassList(mediumTextSizeClassName);
                    label?.AddToClassList(normalTextClassName);
                    label?.AddToClassList(textWhiteClassName);
                    if (icon != null)
                        icon.Variant = Icon.Variants.Medium;
                    break;
                case Variants.Body2:
                    label?.AddToClassList(smallTextSizeClassName);
                    label?.AddToClassList(normalTextClassName);
                    label?.AddToClassList(textWhiteClassName);
                    if (icon != null)
                        icon.Variant = Icon.Variants.Small;
                    break;
                // Subtitles add no weight class and use gray instead of white.
                case Variants.Subtitle1:
                    label?.AddToClassList(smallTextSizeClassName);
                    label?.AddToClassList(textGrayClassName);
                    if (icon != null)
                        icon.Variant = Icon.Variants.Medium;
                    break;
                case Variants.Subtitle2:
                    label?.AddToClassList(extraSmallTextSizeClassName);
                    label?.AddToClassList(textGrayClassName);
                    if (icon != null)
                        icon.Variant = Icon.Variants.Small;
                    break;
                // The size-only variants add a single font-size class, with no colour or weight
                // class.
                case Variants.XSmall:
                    label?.AddToClassList(xSmallFontSizeClassName);
                    if (icon != null)
                        icon.Variant = Icon.Variants.ExtraSmall;
                    break;
                case Variants.Small:
                    label?.AddToClassList(smallFontSizeClassName);
                    if (icon != null)
                        icon.Variant = Icon.Variants.Small;
                    break;
                case Variants.Medium:
                    label?.AddToClassList(mediumFontSizeClassName);
                    if (icon != null)
                        icon.Variant = Icon.Variants.Medium;
                    break;
                case Variants.Large:
                    label?.AddToClassList(largeFontSizeClassName);
                    if (icon != null)
                        icon.Variant = Icon.Variants.Big;
                    break;
                case Variants.XLarge:
                    label?.AddToClassList(xLargeFontSizeClassName);
                    if (icon != null)
                        icon.Variant = Icon.Variants.ExtraBig;
                    break;
            }
        }
        private void UpdateIconColor(Color value) {
            // The colour is handed to the Icon element; how it is drawn is up to Icon.
            IconApp.IconColor = value;
        }
        private void UpdateTextColor(Color value) {
            // Inline colour, which takes precedence over the text--white and text--gray classes.
            Label.style.color = value;
        }
    }
}
