/*
 * Builds a tab whose header can be collapsed to a centered icon, tinted by a color code, and given
 * an extra icon button. The color-code, collapse, variant and button properties each act only when
 * the new value differs, then restyle the header through USS classes or direct style writes.
 * IconColor stores the icon tint, which the hover callbacks and Highlight brighten. A click on the
 * header button flips the alternate-icon mode and then raises EvtButtonClicked with the new mode.
 * ExtraInfos holds string data keyed by the property-key constants.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.UIComponent
{
  [UxmlElement]
  partial class CustomTab : Tab, ICollapsible
  {
    #region Child element names and classes
    public static readonly string ussClassName = "custom-tab";
    /// <summary>
    /// Header classes are derived from the root class, so every modifier below reads
    /// "custom-tab__header--...".
    /// </summary>
    private static readonly string customTabHeaderUssClassName = $"{ussClassName}__header";
    private static readonly string customTabHeaderCollapsedClassName = $"{customTabHeaderUssClassName}--collapsed";

    private static readonly string grayHeaderClassName = $"{customTabHeaderUssClassName}--gray";
    private static readonly string purpleHeaderClassName = $"{customTabHeaderUssClassName}--purple";
    private static readonly string greenHeaderClassName = $"{customTabHeaderUssClassName}--green";
    private static readonly string blueHeaderClassName = $"{customTabHeaderUssClassName}--blue";
    private static readonly string yellowHeaderClassName = $"{customTabHeaderUssClassName}--yellow";
    private static readonly string redHeaderClassName = $"{customTabHeaderUssClassName}--red";

    private static readonly string customButtonClassName = $"{customTabHeaderUssClassName}__custom-button";

    /// <summary>
    /// Each channel is a 0–255 component divided by 255 to give Unity's 0–1 color range.
    /// </summary>
    public static readonly Color GrayTintColor = new Color(147.0f / 255.0f, 147.0f / 255.0f, 158.0f / 255.0f);
    public static readonly Color PurpleTintColor = new Color(142.0f / 255.0f, 77.0f / 255.0f, 244.0f / 255.0f);
    public static readonly Color GreenTintColor = new Color(117.0f / 255.0f, 223.0f / 255.0f, 91.0f / 255.0f);
    public static readonly Color BlueTintColor = new Color(68.0f / 255.0f, 132.0f / 255.0f, 247.0f / 255.0f);
    public static readonly Color YellowTintColor = new Color(239.0f / 255.0f, 158.0f / 255.0f, 54.0f / 255.0f);
    public static readonly Color RedTintColor = new Color(220.0f / 255.0f, 0.0f / 255.0f, 0.0f / 255.0f);
    #endregion

    #region Child elements
    private readonly VisualElement m_TabHeader;
    private readonly Image m_TabHeaderImage;
    private readonly Label m_TabHeaderLabel;
    private readonly CustomButton customButton;
    #endregion

    #region Variants
    public enum Variants
    {
      Default,
      Asset,
    }

    public enum ColorCodeVariants
    {
      None,
      Gray,
      Purple,
      Green,
      Blue,
      Yellow,
      Red
    }

    #endregion

    #region Property keys
    /// <summary>
    /// Keys for entries in ExtraInfos.
    /// </summary>
    public const string ASSET_ID_KEY = "AssetId";
    public const string TAB_INDEX_KEY = "TabIndex";
    public const string NAME_KEY = "Name";
    #endregion

    /// <summary>
    /// Added to each of r, g and b when hovering or highlighting. Gray 147/255 ≈ 0.576 becomes ≈
    /// 0.776.
    /// </summary>
    private const float HOVER_ADDED_VALUE = 0.2f;
    private const string JUSTIFY_CONTENTS_CENTER = "justify--center";

    #region Unity Properties
    [UxmlAttribute("name-id")]
    public string NameId
    {
      // Reads and writes the element's name, so lookups by name find this tab.
      get => name;
      set
      {
        name = value;
        // TryAdd keeps the first stored name, so a later rename changes the element name but not
        // the ExtraInfos entry.
        ExtraInfos.TryAdd(NAME_KEY, value);
      }
    }

    private Variants variant;
    [UxmlAttribute("variant")]
    public Variants Variant
    {
      get => variant;
      set
      {
        // Closeability is only set on a change, so assigning Default to a new tab leaves closeable
        // as the base Tab set it.
        if (variant != value)
        {
          variant = value;
          UpdateVariant(value);
        }
      }
    }

    private bool isCollapsed;

    [UxmlAttribute("is-collapsed")]
    public bool IsCollapsed
    {
      get => isCollapsed;
      set
      {
        if (isCollapsed != value)
        {
          isCollapsed = value;
          // Collapsing centers the header, hides the label through the empty-label class and
          // styles the image as standalone. Expanding reverses each class.
          m_TabHeader.EnableInClassList(JUSTIFY_CONTENTS_CENTER, value);
          m_TabHeaderLabel.EnableInClassList(tabHeaderEmptyLabeUssClassName, value);
          m_TabHeaderImage.EnableInClassList(tabHeaderStandaloneImageUssClassName, value);
          m_TabHeader.EnableInClassList(customTabHeaderCollapsedClassName, value);
          // The collapsed and expanded states write different keywords to the image's inline right
          // margin.
          m_TabHeaderImage.style.marginRight = value ? StyleKeyword.Undefined : StyleKeyword.Null;
        }
      }
    }

    private ColorCodeVariants colorCode;

    [UxmlAttribute("color-code")]
    public ColorCodeVariants ColorCode
    {
      get => colorCode;
      set
      {
        if (colorCode != value)
        {
          colorCode = value;
          UpdateColorCode(colorCode);
        }
      }
    }

    private CustomButton.ButtonVariants buttonVariant;

    [UxmlAttribute("button-variant")]
    public CustomButton.ButtonVariants ButtonVariant
    {
      get => buttonVariant;
      set
      {
        if (buttonVariant != value)
        {
          buttonVariant = value;
          // Forwards to the header button, which applies the look.
          customButton.Variant = value;
        }
      }
    }

    private string buttonIconPath;

    [UxmlAttribute("button-icon-path")]
    public string ButtonIconPath
    {
      get => buttonIconPath;
      set
      {
        if (buttonIconPath != value)
        {
          buttonIconPath = value;
          customButton.IconPath = value;

          // The constructor makes the button ignore pointer input, so it only receives clicks once
          // a non-empty icon path is set.
          if (!string.IsNullOrEmpty(buttonIconPath))
          {
            customButton.Button.pickingMode = PickingMode.Position;
          }
        }
      }
    }

    private string altButtonIconPath;

    [UxmlAttribute("alternative-button-icon-path")]
    public string AltButtonIconPath
    {
      get => altButtonIconPath;
      set
      {
        if (altButtonIconPath != value)
        {
          // Only stored here. It takes effect when IsButtonInAlternateMode becomes true.
          altButtonIconPath = value;
        }
      }
    }

    private bool isButtonInAlternateMode;

    public bool IsButtonInAlternateMode
    {
      get => isButtonInAlternateMode;
      set
      {
        if (isButtonInAlternateMode != value)
        {
          isButtonInAlternateMode = value;

          // Swaps the button icon between the alternate and normal paths to match the mode.
          if (value)
          {
            customButton.IconPath = AltButtonIconPath;
          }
          else
          {
            customButton.IconPath = ButtonIconPath;
          }
        }
      }
    }

    private Color iconColor;

    public Color IconColor
    {
      get => iconColor;
      set
      {
        if (!iconColor.Equals(value))
        {
          iconColor = value;
          // Applies the tint now. The hover-in handler shows the brightened color and the
          // hover-out handler restores the captured value.
          m_TabHeaderImage.tintColor = iconColor;
          m_TabHeader.RegisterCallback<MouseOverEvent>(_ => m_TabHeaderImage.tintColor = new Color(value.r + HOVER_ADDED_VALUE, value.g + HOVER_ADDED_VALUE, value.b + HOVER_ADDED_VALUE));
          m_TabHeader.RegisterCallback<MouseLeaveEvent>(_ => m_TabHeaderImage.tintColor = value);
        }
      }
    }
    #endregion

    public readonly Dictionary<string, string> ExtraInfos = new();
    /// <summary>
    /// Starts as an empty handler so Invoke needs no null check.
    /// </summary>
    public event Action<CustomTab, bool> EvtButtonClicked = (_, _) => { };

    [HideInInspector]
    [UxmlAttribute("closeable")]
    private bool overrideCloseable = false;

    public CustomTab()
    {
      AddToClassList(ussClassName);

      // Looks up header parts the base Tab already built. Image and label ignore picking so
      // pointer events target the header, where the hover callbacks sit.
      m_TabHeaderImage = this.Q<Image>(tabHeaderImageUssClassName);
      m_TabHeaderImage.pickingMode = PickingMode.Ignore;
      m_TabHeader = this.Q<VisualElement>(tabHeaderUssClassName);
      m_TabHeaderLabel = this.Q<Label>(tabHeaderLabelUssClassName);
      m_TabHeaderLabel.pickingMode = PickingMode.Ignore;

      // Starts with no button variant and a gray icon, and is added as the last child of the
      // header.
      customButton = new CustomButton
      {
        Variant = CustomButton.ButtonVariants.NONE,
        IconColor = GrayTintColor,
      };
      customButton.Button.pickingMode = PickingMode.Ignore;
      customButton.AddToClassList(customButtonClassName);
      m_TabHeader.Add(customButton);
      customButton.Button.clicked += ButtonClickEventHandler;
    }

    public CustomTab(string name) : this()
    {
      NameId = name;
    }

    #region Event handlers
    private void ButtonClickEventHandler()
    {
      // The mode flips before the event fires, so subscribers receive the new mode and see the
      // icon already swapped.
      IsButtonInAlternateMode = !IsButtonInAlternateMode;
      EvtButtonClicked.Invoke(this, IsButtonInAlternateMode);
    }
    #endregion

    #region Event value changes
    private void UpdateVariant(Variants newVariant)
    {
      // Asset tabs can be closed and Default tabs cannot.
      switch (newVariant)
      {
        case Variants.Default:
          closeable = false;
          break;
        case Variants.Asset:
          closeable = true;
          break;
      }
    }

    private void UpdateColorCode(ColorCodeVariants newColorCode)
    {
      // Clears all six color classes first, so at most one stays on the header.
      m_TabHeader.RemoveFromClassList(grayHeaderClassName);
      m_TabHeader.RemoveFromClassList(purpleHeaderClassName);
      m_TabHeader.RemoveFromClassList(greenHeaderClassName);
      m_TabHeader.RemoveFromClassList(blueHeaderClassName);
      m_TabHeader.RemoveFromClassList(yellowHeaderClassName);
      m_TabHeader.RemoveFromClassList(redHeaderClassName);

      switch (newColorCode)
      {
        // None matches no case: the header loses its color class but IconColor keeps its last
        // value.
        default:
          break;
        case ColorCodeVariants.Gray:
          m_TabHeader.AddToClassList(grayHeaderClassName);
          // IconColor also sets the image tint when the color changes. The direct tint write below
          // applies the color even when IconColor already held it.
          IconColor = GrayTintColor;
          m_TabHeaderImage.tintColor = GrayTintColor;
          break;
        case ColorCodeVariants.Purple:
          m_TabHeader.AddToClassList(purpleHeaderClassName);
          IconColor = PurpleTintColor;
          m_TabHeaderImage.tintColor = PurpleTintColor;
          break;
        case ColorCodeVariants.Green:
          m_TabHeader.AddToClassList(greenHeaderClassName);
          IconColor = GreenTintColor;
          m_TabHeaderImage.tintColor = GreenTintColor;
          break;
        case ColorCodeVariants.Blue:
          m_TabHeader.AddToClassList(blueHeaderClassName);
          IconColor = BlueTintColor;
          break;
        case ColorCodeVariants.Yellow:
          m_TabHeader.AddToClassList(yellowHeaderClassName);
          IconColor = YellowTintColor;
          break;
        case ColorCodeVariants.Red:
          m_TabHeader.AddToClassList(redHeaderClassName);
          IconColor = RedTintColor;
          break;
      }
    }
    #endregion

    /// <summary>
    /// Uses the same per-channel offset as hover, based on the stored iconColor. Red becomes r ≈
    /// 1.063 and g = b = 0.2.
    /// </summary>
    public void Highlight(bool doesHighLight)
    {
      if (doesHighLight)
      {
        m_TabHeaderImage.tintColor = new Color(iconColor.r + HOVER_ADDED_VALUE, iconColor.g + HOVER_ADDED_VALUE, iconColor.b + HOVER_ADDED_VALUE);
      }
      else
      {
        m_TabHeaderImage.tintColor = iconColor;
      }
    }

    /// <summary>
    /// Hides only the header element.
    /// </summary>
    public void Hide() => m_TabHeader.Hide();
  }
}
