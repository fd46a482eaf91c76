/*
 * Draws an image as the element's background, taking it either from a Resources path or from a
 * Texture2D, and hides the element whenever no texture is available. Size comes from a variant USS
 * class or from explicit pixel Height and Width strings, which override the stylesheet while they
 * are set. Collapsing swaps in the texture at collapsedIconPath, drops the explicit size and
 * centres the element; expanding restores the Path texture and the stored sizes. Both texture
 * setters go through TrySetIconTexture, which keeps iconTexture in step with what is shown.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.UIComponent
{
    [UxmlElement]
    public class Icon : VisualElement, ICollapsible
    {
        private const string ALIGN_SELF_CENTER_CLASS_NAME = "align-self--center";

        public static readonly string UssClassName = "icon";
        public static readonly string iconExtraBigUssClassName = UssClassName + "--extra-big";
        private static readonly string iconBigUssClassName = UssClassName + "--big";
        private static readonly string iconMediumUssClassName = UssClassName + "--medium";
        private static readonly string iconSmallUssClassName = UssClassName + "--small";
        private static readonly string iconExtraSmallUssClassName = UssClassName + "--extra-small";

        public enum Variants { Auto, ExtraBig, Big, Medium, Small, ExtraSmall }

        private Variants variant;
        private string path;
        private Texture2D iconTexture;
        /// <summary>
        /// Read only when IsCollapsed changes; while it is empty, collapsing changes nothing but
        /// the flag and how UpdateHeight and UpdateWidth treat sizes.
        /// </summary>
        [UxmlAttribute("collapsed-icon-path")]
        private string collapsedIconPath;
        private Color iconColor;
        private bool isCollapsed;
        private string height;
        private string width;

        [UxmlAttribute]
        public Variants Variant
        {
            get => variant;
            set
            {
                // A class is added only when the value changes; UpdateVariant only adds classes,
                // and Auto adds none.
                if (variant != value)
                {
                    variant = value;
                    UpdateVariant(value);
                }
            }
        }

        [UxmlAttribute]
        public string Path
        {
            get => path;
            set
            {
                // While collapsed, the collapsed texture stays on screen and the new value is not
                // stored, so the visibility check below uses the earlier path.
                if (!isCollapsed)
                {
                    path = value;
                    TrySetIconTexture(value);
                }

                // A null or empty path hides the icon, matching the texture load.
                if (string.IsNullOrEmpty(path))
                {
                    this.Hide();
                    return;
                }

                this.Show();
            }
        }

        [UxmlAttribute]
        public Texture2D IconTexture
        {
            get => iconTexture;
            set
            {
                if (iconTexture != value)
                {
                    // Resolves to the private Texture2D overload, which hides the element and
                    // clears the field for a null or destroyed texture.
                    TrySetIconTexture(value);
                }

                // The texture setter clears the field when given null, so the icon is hidden.
                if (iconTexture == null)
                {
                    this.Hide();
                    return;
                }

                this.Show();
            }
        }

        [UxmlAttribute]
        public Color IconColor
        {
            get => iconColor;
            set
            {
                if (iconColor != value)
                {
                    iconColor = value;
                    UpdateColor();
                }
            }
        }

        [UxmlAttribute("is-collapsed")]
        public bool IsCollapsed
        {
            get => isCollapsed;
            set
            {
                // Setting the same state again returns early, so no texture is reloaded.
                if (isCollapsed == value)
                {
                    return;
                }

                isCollapsed = value;

                if (isCollapsed && !string.IsNullOrEmpty(collapsedIconPath))
                {
                    // Since isCollapsed is already true, UpdateHeight and UpdateWidth clear the
                    // inline size whatever they are given, and reapplying the variant class lets
                    // the USS size take over.
                    TrySetIconTexture(collapsedIconPath);
                    UpdateVariant(variant);
                    UpdateWidth(string.Empty);
                    UpdateHeight(string.Empty);
                    AddToClassList(ALIGN_SELF_CENTER_CLASS_NAME);
                }
                else if (!isCollapsed && !string.IsNullOrEmpty(collapsedIconPath))
                {
                    // isCollapsed is false by now, so the stored Width and Height strings are
                    // applied again, and the Path texture is loaded back in place of the collapsed
                    // one.
                    TrySetIconTexture(Path);
                    UpdateWidth(Width);
                    UpdateHeight(Height);
                    RemoveFromClassList(ALIGN_SELF_CENTER_CLASS_NAME);
                }
            }
        }

        [UxmlAttribute]
        public string Height
        {
            get => height;
            set
            {
                height = value;
                UpdateHeight(value);
            }
        }

        [UxmlAttribute]
        public string Width
        {
            get => width;
            set
            {
                width = value;
                UpdateWidth(value);
            }
        }

        public Icon()
        {
            AddToClassList(UssClassName);
        }

        public VisualElement GetIcon()
        {
            return this;
        }

        public bool TrySetIconTexture(string iconPath)
        {
            var texture = Resources.Load<Texture2D>(iconPath);

            // Returns false and hides the element when the path is empty or nothing loads from it;
            // the Unity bool check on the texture also treats a destroyed asset as missing.
            if (string.IsNullOrEmpty(iconPath) || !texture)
            {
                this.Hide();
                iconTexture = null;
                return false;
            }

            this.Show();
            style.backgroundImage = new StyleBackground(texture);
            iconTexture = texture;
            return true;
        }

        private bool TrySetIconTexture(Texture2D texture)
        {
            if (!texture)
            {
                this.Hide();
                iconTexture = null;
                return false;
            }

            style.backgroundImage = new StyleBackground(texture);
            iconTexture = texture;
            this.Show();
            return true;
        }

        private void UpdateColor()
        {
            // Applies as a tint over the background image rather than as a fill colour.
            style.unityBackgroundImageTintColor = iconColor;
        }

        private void UpdateHeight(string iconHeight)
        {
            // Values are whole pixels, so "24" sets a height of 24 px; an empty string, "0", or
            // any value while collapsed clears the inline height so USS decides; a non-integer
            // such as "24px" makes int.Parse throw FormatException.
            if (!string.IsNullOrEmpty(iconHeight) && iconHeight != "0" && !IsCollapsed)
            {
                style.height = int.Parse(iconHeight);
                return;
            }

            style.height = StyleKeyword.Null;
        }

        private void UpdateWidth(string iconWidth)
        {
            // Follows the same rule as UpdateHeight, applied to width.
            if (!string.IsNullOrEmpty(iconWidth) && iconWidth != "0" && !IsCollapsed)
            {
                style.width = int.Parse(iconWidth);
                return;
            }

            style.width = StyleKeyword.Null;
        }

        private void UpdateVariant(Variants newVariant)
        {
            // Auto has no case, so it leaves the current classes as they are.
            switch (newVariant)
            {
                case Variants.ExtraBig:
                    AddToClassList(iconExtraBigUssClassName);
                    break;
                case Variants.Big:
                    AddToClassList(iconBigUssClassName);
                    break;
                case Variants.Medium:
                    AddToClassList(iconMediumUssClassName);
                    break;
                case Variants.Small:
                    AddToClassList(iconSmallUssClassName);
                    break;
                case Variants.ExtraSmall:
                    AddToClassList(iconExtraSmallUssClassName);
                    break;
            }
        }
    }
}
