/*
 * Lays out a small grey label followed by a plain divider element, both styled through USS class
 * names built from the "divider" prefix. Text and IconPath are passed on to the label when they
 * change, and the Text setter also switches a modifier class according to whether any text is set.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.UIComponent
{
    [UxmlElement]
    internal partial class Divider : VisualElement
    {

        static readonly string UssClassName = "divider";
        /// <summary>
        /// Modifier class added while text is null or empty, so stylesheets can style a divider
        /// that has no label text differently.
        /// </summary>
        static readonly string noLabelClassName = $"{UssClassName}--no-label";
        static readonly string labelClassName = $"{UssClassName}__label";
        static readonly string dividerClassName = $"{UssClassName}__divider";

        public readonly CustomLabel Label;
        readonly VisualElement divider;

        Variants variant;
        string text;
        string iconPath;
        [UxmlAttribute]
        public Variants Variant
        {
            get => variant;
            set
            {
                if (variant != value)
                {
                    variant = value;
                    UpdateVariant(value);
                }
            }
        }
        [UxmlAttribute]
        public string Text
        {
            get => text;
            set
            {
                if (text != value)
                {
                    text = value;
                    Label.Text = value;
                }
                // This runs even when the value is unchanged, so every assignment re-syncs the
                // modifier. Null or "" adds the class, and any non-empty text removes it.
                EnableInClassList(noLabelClassName, string.IsNullOrEmpty(text));
            }
        }

        [UxmlAttribute]
        public string IconPath
        {
            get => iconPath;
            set
            {
                if (iconPath != value)
                {
                    iconPath = value;
                    Label.IconPath = value;
                }
            }
        }

        public Divider()
        {
            AddToClassList(UssClassName);
            // The text field is still null at this point, so every new divider starts with the
            // no-label modifier until a non-empty Text is assigned.
            EnableInClassList(noLabelClassName, string.IsNullOrEmpty(text));
            // The label starts with empty text, which matches the no-label state set just above.
            Label = new()
            {
                Variant = CustomLabel.Variants.XSmall,
                Text = string.Empty,
                TextColor = new Color(0.47843137f, 0.47843137f, 0.49803922f, 1f)
            };
            Label.AddToClassList(labelClassName);
            divider = new();
            divider.AddToClassList(dividerClassName);
            // The label is added first, so it comes before the divider line among the children.
            Add(Label);
            Add(divider);
        }

        void UpdateVariant(Variants newVariant)
        {
            switch (newVariant)
            {
                case Variants.Default:
                    break;
                default:
                    break;
            }
        }

        public enum Variants
        {
            Default

        }
    }
}
