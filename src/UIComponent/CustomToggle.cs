/*
 * Implements a bool field drawn as nothing, a checkbox or a slider with a knob, with an optional
 * icon placed before its label. Click, navigation submit and, outside editor panels,
 * Enter/Return/Space flip the value through the value property. SetValueWithoutNotify keeps the
 * slider class and the inner checkbox in step with the value. Changing Variant attaches and shows
 * the matching child and hides the other.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.UIComponent
{
  [UxmlElement]
  partial class CustomToggle : BaseField<bool>
  {
    #region Child element names and classes
    public static readonly string ussClassName = "custom-toggle";
    public static readonly string inputUssClassName = $"{ussClassName}__input";
    public static readonly string inputSliderUssClassName = $"{ussClassName}__input-slider";
    public static readonly string labelContainerUssClassName = $"{ussClassName}__label-container";

    public static readonly string inputSliderKnobUssClassName = $"{inputSliderUssClassName}-knob";
    public static readonly string inputSliderCheckedUssClassName = $"{inputSliderUssClassName}--checked";
    #endregion

    #region Child elements
    private readonly VisualElement input;
    private readonly VisualElement knob;
    /// <summary>
    /// Display-only mirror of the value. It ignores picking so clicks reach this toggle.
    /// </summary>
    public readonly Toggle checkBox;
    public readonly Icon icon;
    private readonly VisualElement labelContainer;

    #endregion

    #region Variants
    public enum Variants
    {
      Empty,
      Checkbox,
      Slider,
    }
    #endregion

    #region Unity Properties
    private Variants variant;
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

    private string iconPath = string.Empty;
    [UxmlAttribute]
    public string IconPath
    {
      get => iconPath;
      set
      {
        if (iconPath != value)
        {
          iconPath = value;
          icon.Path = iconPath;
        }

        // The icon is inserted at the front of the label container on any assignment, even an
        // unchanged or empty path, so it sits before the label.
        if (!labelContainer.Contains(icon))
        {
          labelContainer.Insert(0, icon);
        }
      }
    }
    #endregion

    #region Event value changes
    private void UpdateVariant(Variants newVariant)
    {
      switch (newVariant)
      {
        default:
          break;
        case Variants.Checkbox:
          if (input.ClassListContains(inputSliderUssClassName))
          {
            input.RemoveFromClassList(inputSliderUssClassName);
          }

          if (input.ClassListContains(inputSliderCheckedUssClassName))
          {
            input.RemoveFromClassList(inputSliderCheckedUssClassName);
          }

          // Checkbox and knob are only attached when their variant is first chosen. The default
          // Empty variant attaches neither.
          input.Add(checkBox);
          checkBox.Show();
          knob.Hide();
          break;
        case Variants.Slider:
          if (!input.ClassListContains(inputSliderUssClassName))
          {
            input.AddToClassList(inputSliderUssClassName);
          }

          // The checked class is added only when the current value is true, so a slider chosen
          // after the value was set already shows that state.
          if (!input.ClassListContains(inputSliderCheckedUssClassName) && value)
          {
            input.AddToClassList(inputSliderCheckedUssClassName);
          }

          input.Add(knob);
          knob.Show();
          checkBox.Hide();
          break;
        case Variants.Empty:
          if (input.ClassListContains(inputSliderUssClassName))
          {
            input.RemoveFromClassList(inputSliderUssClassName);
          }

          if (input.ClassListContains(inputSliderCheckedUssClassName))
          {
            input.RemoveFromClassList(inputSliderCheckedUssClassName);
          }

          knob.Hide();
          checkBox.Hide();
          break;
      }
    }

    #endregion

    public CustomToggle() : this(null)
    { }

    /// <summary>
    /// Passes null as the visual input so the base field builds its own, which is then fetched by
    /// its input class.
    /// </summary>
    public CustomToggle(string label) : base(label, null)
    {
      AddToClassList(ussClassName);

      icon = new Icon
      {
        Variant = Icon.Variants.Small,
        Path = string.Empty,
      };

      labelContainer = new VisualElement();
      labelContainer.AddToClassList(labelContainerUssClassName);
      // Moves the base label into the container, so the icon and label share one row ahead of the
      // input.
      labelContainer.Add(labelElement);
      Add(labelContainer);

      input = this.Q(className: BaseField<bool>.inputUssClassName);
      input.AddToClassList(inputUssClassName);
      // Re-adding the input puts it after the label container.
      Add(input);

      knob = new VisualElement();
      knob.AddToClassList(inputSliderKnobUssClassName);

      checkBox = new Toggle
      {
        pickingMode = PickingMode.Ignore,
      };
    }

    protected override void HandleEventBubbleUp(EventBase evt)
    {
      base.HandleEventBubbleUp(evt);

      CustomToggle toggle = evt.currentTarget as CustomToggle;

      // Each handled case stops propagation so an enclosing toggle or ancestor doesn't also act on
      // the same event.
      if (evt.eventTypeId == ClickEvent.TypeId())
      {
        toggle.ToggleValue();
        evt.StopPropagation();
      }
      else if (evt.eventTypeId == NavigationSubmitEvent.TypeId())
      {
        toggle.ToggleValue();
        evt.StopPropagation();
      }
      else if (evt.eventTypeId == KeyDownEvent.TypeId())
      {
        KeyDownEvent kde = evt as KeyDownEvent;
        // Inside editor panels key presses are left to other handlers and do not toggle.
        if (toggle.panel?.contextType == ContextType.Editor)
        {
          return;
        }

        if (kde.keyCode == KeyCode.KeypadEnter || kde.keyCode == KeyCode.Return || kde.keyCode == KeyCode.Space)
        {
          toggle.ToggleValue();
          evt.StopPropagation();
        }
      }
    }

    private void ToggleValue()
    {
      // Going through the value property notifies change listeners, unlike SetValueWithoutNotify.
      value = !value;
    }

    public override void SetValueWithoutNotify(bool newValue)
    {
      base.SetValueWithoutNotify(newValue);
      // Only the slider variant keeps the checked class. The checkbox is updated in every variant,
      // even while hidden.
      if (Variant == Variants.Slider)
      {
        input.EnableInClassList(inputSliderCheckedUssClassName, newValue);
      }
      checkBox.value = newValue;
    }
  }
}
