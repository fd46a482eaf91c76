/*
 * Builds a pagination row: a chevron-left button, a group of labels for the name, current page and
 * total, and a chevron-right button. The Width and Height attributes write inline pixel sizes
 * straight onto the element, or clear them. Both setters store the string and reapply the style on
 * every assignment, even when the value has not changed.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.UIComponent
{
    [UxmlElement]
    partial class PaginationApp : VisualElement
    {
        public static readonly string UssClassName = "pagination";
        static readonly string paginationPageClassName = UssClassName + "__page";
        static readonly string paginationNameClassName = UssClassName + "__name";
        static readonly string paginationPreviousButtonClassName = UssClassName + "__previous--button";
        static readonly string paginationNextButtonClassName = UssClassName + "__next--button";

        const string CHEVRON_LEFT_ICON_PATH = "UI/Icons/Actions/chevron-left";
        const string CHEVRON_RIGHT_ICON_PATH = "UI/Icons/Actions/chevron-right";

        /// <summary>
        /// Points to this element itself, so the size styles apply to the pagination root.
        /// </summary>
        private readonly VisualElement container;
        private readonly CustomButton previousButton;
        private readonly CustomButton nextButton;
        private readonly Label paginationNameLabel;
        private readonly Label currentPage;
        private readonly Label totalPage;
        private string height;
        private string width;

        [UxmlAttribute]
        public string Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
                UpdateHeight();
            }
        }

        [UxmlAttribute]
        public string Width
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
                UpdateWidth();
            }
        }

        public PaginationApp()
        {
            AddToClassList(UssClassName);
            container = this;

            previousButton = new CustomButton()
            {
                Text = "",
                IconPath = CHEVRON_LEFT_ICON_PATH,
                Variant = CustomButton.ButtonVariants.GHOST
            };

            previousButton.AddToClassList(paginationPreviousButtonClassName);

            var paginationInfoContainer = new VisualElement();
            paginationInfoContainer.AddToClassList(paginationPageClassName);
            paginationNameLabel = new Label
            {
                text = ""
            };

            paginationNameLabel.AddToClassList(paginationNameClassName);

            currentPage = new Label
            {
                text = "1"
            };

            // The total label carries its own " / " separator, so the current and total labels
            // read as "1 / 2" side by side.
            totalPage = new Label
            {
                text = " / 2"
            };

            paginationInfoContainer.Add(paginationNameLabel);
            paginationInfoContainer.Add(currentPage);
            paginationInfoContainer.Add(totalPage);

            nextButton = new CustomButton()
            {
                Text = "",
                IconPath = CHEVRON_RIGHT_ICON_PATH,
                Variant = CustomButton.ButtonVariants.GHOST
            };

            nextButton.AddToClassList(paginationNextButtonClassName);

            Add(previousButton);
            Add(paginationInfoContainer);
            Add(nextButton);
        }

        void UpdateWidth()
        {
            // Null, empty and "0" all mean "no fixed width". Any other value is parsed as whole
            // pixels, so "120" gives 120 px, and "50%" or "120px" throws a FormatException.
            if (width != "" && width != null && width != "0")
            {
                container.style.width = int.Parse(width);
            }
            else
            {
                // Auto is an explicit inline value, so it overrides any width from a stylesheet.
                container.style.width = StyleKeyword.Auto;
            }
        }

        void UpdateHeight()
        {
            if (height != "" && height != null && height != "0")
            {
                container.style.height = int.Parse(height);
            }
            else
            {
                // Unlike the width, Null removes the inline height, so the stylesheet height takes
                // effect again.
                container.style.height = StyleKeyword.Null;
            }
        }
        public enum TextFieldVariants
        {
            DEFAULT,
            SEARCH
        }
    }
}
