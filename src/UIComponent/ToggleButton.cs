using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UIElements;

namespace Dravinor.UIComponent
{

    /// <summary>
    /// This class represents a ToggleButton <see cref="ToggleButton"/> that can toggle states.
    /// </summary>
    [UxmlElement]
    internal partial class ToggleButton : CustomButton
    {
        private bool isSelected = false;

        /// <summary>
        /// Define a UXML attribute "is-selected" of type bool.
        /// Attribute is named "IsSelected" but it's referred as "is-selected" from UXML.
        /// Default value is false.
        /// </summary>
        [UxmlAttribute]
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                // The selected class is only touched when the state actually changes.
                if (isSelected == value)
                {
                    return;
                }

                isSelected = value;
                UpdateIsSelected(value);
            }
        }
        /// <summary>
        /// The empty delegate lets clicked() be invoked without a null check.
        /// </summary>
        public event Action clicked = delegate { };
        public static readonly string UssClassName = "toggle-button";

        /// <summary>
        /// Applied to IconButton rather than to this element, giving "toggle-button--selected".
        /// </summary>
        private static readonly string isSelectedClassName = UssClassName + "--selected";

        /// <summary>
        /// Initializes <see cref="ToggleButton"/> with default setting.
        /// </summary>
        public ToggleButton()
        {
            Variant = ButtonVariants.DEFAULT;
            Button.clicked += OnButtonClicked;
        }

        /// <summary>
        /// Triggered when state is toggled.
        /// </summary>
        /// <param name="isSelected">True if selected.</param>
        private void UpdateIsSelected(bool isSelected)
        {
            if (isSelected)
            {
                if (IconButton.ClassListContains(isSelectedClassName) == false)
                {
                    IconButton.AddToClassList(isSelectedClassName);
                }
            }
            else if (IconButton.ClassListContains(isSelectedClassName))
            {
                IconButton.RemoveFromClassList(isSelectedClassName);
            }
        }

        /// <summary>
        /// Triggered when button <see cref="Button"/> is clicked.
        /// </summary>
        private void OnButtonClicked()
        {
            // Clicking an already selected button does nothing. It can only be deselected by
            // setting IsSelected to false, and clicked fires only on the change to selected.
            if (IsSelected == true)
            {
                return;
            }

            // Always sets the value to true, because of the return above.
            IsSelected = !IsSelected;
            clicked();
        }
    }
}
