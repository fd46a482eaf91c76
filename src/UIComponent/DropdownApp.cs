/*
 * Wraps a UI Toolkit DropdownField in a configurable element whose UXML attributes set its label,
 * comma-separated choices, default choice, prefix text and sizes, plus optional extras: a search
 * input, per-choice tooltips, per-choice icons and a utility button inside the popup. The extras
 * attach to the open popup: a pointer press on the dropdown (or, with search on, a geometry change
 * of the search input) calls OnOpenDropdownMenu, which waits briefly and then finds the popup in
 * the panel by Unity's dropdown class names. Search text is filtered half a second after a key
 * press, by substring or through CustomSearchController, and the result shows or hides the popup
 * items. The dropdown's value-changed callback keeps the prefix text and the selected-choice icon
 * in step with the selection.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using System.Linq;
using Dravinor.Tasks;
using Dravinor.Controllers;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.UIComponent
{
    [UxmlElement]
    internal partial class DropdownApp : VisualElement, ICollapsible
    {
        /// <summary>
        /// Names built on UssClassName are this element's own USS classes; the unity-base-* names
        /// further down are Unity's dropdown classes and serve only to find parts of the field and
        /// of its popup.
        /// </summary>
        public static readonly string UssClassName = "dropdown-app";
        private static readonly string dropdownCollapsedClassName = $"{UssClassName}--collapsed";
        public static readonly string UssClassNameCustomDropdown = "custom-" + UssClassName;
        public static readonly string tooltipClassName = $"{UssClassName}__label-tooltip";
        public static readonly string tooltipFirstClassName = $"{UssClassName}__label-tooltip--first";
        private static readonly string hasChoiceIconClassName = $"{UssClassName}--has-choice-icon";
        private static readonly string inputTextOverrideClassName = $"{UssClassName}--override-with-input-text";
        private static readonly string prefixLabelClassName = $"{UssClassName}__prefix-label";
        private static readonly string prefixTextClassName = $"{UssClassName}__prefix-text";
        private static readonly string prefixTextHintClassName = $"{UssClassName}__prefix-text--text-hint";
        private static readonly string inputSearchClassName = $"{UssClassName}__search-input";
        private static readonly string utilButtonClassName = $"{UssClassName}__util-button";
        private static readonly string iconClassName = $"{UssClassName}__icon";
        private static readonly string dropdownContainerOuterClassName = "unity-base-dropdown__container-outer";
        private static readonly string dropdownChoiceClassName = "unity-base-dropdown__item";
        private static readonly string dropdownChoiceContentClassName = $"{dropdownChoiceClassName}-content";
        private static readonly string dropdownChoiceLabelClassName = "unity-base-dropdown__label";
        private static readonly string dropdownInputClassName = "unity-base-field__input";
        private static readonly string dropdownBaseRootClassName = "unity-base-dropdown";
        /// <summary>
        /// Used as the Dropdown's name whenever Id is set to an empty string.
        /// </summary>
        private static readonly string DEFAULT_ID = "dropdown-app";
        /// <summary>
        /// Class of the field's element that displays the selected choice; it is found once in the
        /// constructor and shown or hidden by collapse and visibility calls.
        /// </summary>
        private static readonly string UNITY_TEXT_ELEMENT_CLASS_NAME = "unity-base-popup-field__text";
        /// <summary>
        /// Created in the constructor; the attributes below write their values through to this
        /// field.
        /// </summary>
        public readonly DropdownField Dropdown;
        public InputField InputApp;
        /// <summary>
        /// Each event starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event Action<string> EvtCustomSearch = (a) => { };
        public event Action EvtUtilButtonClicked = () => { };
        public event Action EvtDropdownOpen = () => { };
        private readonly Label prefixLabel;
        private readonly Label prefixText;
        /// <summary>
        /// When set, FilterChoices raises EvtCustomSearch and matches through its CheckKeywordMatch
        /// instead of by plain substring.
        /// </summary>
        public SearchDropdownController CustomSearchController;
        private string originalPrefixText; // this variable is required to have consistent original value
        private readonly VisualElement popupTextElement;
        /// <summary>
        /// Set by hovering or clicking the util button; OnCloseDropdownMenu reads and clears it
        /// when the popup leaves the panel.
        /// </summary>
        private bool isUtilButtonPreviouslyHovered;
        private const string INPUT_APP_ICON_PREFIX_PATH = "UI/Icons/Shapes/Search_1";
        private const string WORKSPACE_ICON_DEFAULT_PATH = "UI/Icons/Shapes/laptop";
        private const string CHOICE_ICON_CLASS_NAME = "dropdown-app__choice-icon";
        /// <summary>
        /// The dropdown's input row; the choice icon and the prefix text are inserted into it.
        /// </summary>
        private readonly VisualElement container;
        /// <summary>
        /// The filter run started by the most recent key press, kept so the next key press can stop
        /// it.
        /// </summary>
        private IEnumerator searchCoRoutineDebounce;
        private EventCallback<KeyDownEvent> keyDownSearchCallback;

        #region UXML EXPOSED VARIABLES

        /// <summary>
        /// prefixLabel is checked before restyling; the label variant is applied only when it has
        /// changed.
        /// </summary>
        [UxmlAttribute]
        public CustomLabel.Variants LabelSize
        {
            get => labelSize;
            set
            {
                if (labelSize != value)
                {
                    labelSize = value;
                    if (prefixLabel is not null)
                        CustomLabel.UpdateVariant(labelSize, prefixLabel);
                }
            }
        }
        CustomLabel.Variants labelSize;

        /// <summary>
        /// Collapsing hides both the prefix text and the selected-choice text and sets the
        /// collapsed modifier class; setting the same value does nothing.
        /// </summary>
        [UxmlAttribute("is-collapsed")]
        public bool IsCollapsed
        {
            get => isCollapsed;
            set
            {
                if (isCollapsed != value)
                {
                    isCollapsed = value;
                    prefixText.SetVisible(!value);
                    popupTextElement.SetVisible(!value);
                    EnableInClassList(dropdownCollapsedClassName, value);
                }
            }
        }
        bool isCollapsed;

        /// <summary>
        /// Forwarded to Dropdown.label, which the field shows in prefixLabel.
        /// </summary>
        [UxmlAttribute]
        public string Label
        {
            get => label;
            set
            {
                if (label != value)
                {
                    label = value;
                    Dropdown.label = label;
                }
            }
        }
        string label;

        [UxmlAttribute]
        public string Id
        {
            get => id;
            set
            {
                if (id != value)
                {
                    id = value;
                    UpdateDropdownId();
                }
            }
        }
        string id;

        /// <summary>
        /// Changing search or tooltip support reruns SetupIcons, which builds or removes the
        /// embedded InputApp.
        /// </summary>
        [UxmlAttribute]
        public bool AllowSearch
        {
            get => allowSearch;
            set
            {
                if (allowSearch != value)
                {
                    allowSearch = value;
                    SetupIcons();
                }
            }
        }
        bool allowSearch;

        [UxmlAttribute]
        public bool AllowTooltip
        {
            get => allowTooltip;
            set
            {
                if (allowTooltip != value)
                {
                    allowTooltip = value;
                    SetupIcons();
                }
            }
        }
        bool allowTooltip;

        /// <summary>
        /// A comma-separated list; UpdateChoices splits it and re-applies DefaultChoiceIndex.
        /// </summary>
        [UxmlAttribute]
        public string Choices
        {
            get => choices;
            set
            {
                if (choices != value)
                {
                    choices = value;
                    UpdateChoices();
                }
            }
        }
        string choices;

        /// <summary>
        /// No change check, and the index is applied at once if choices exist; because
        /// UpdateChoices applies it again, the order of the two attributes in UXML does not matter.
        /// </summary>
        [UxmlAttribute]
        public int DefaultChoiceIndex
        {
            get => defaultChoiceIndex;
            set
            {
                defaultChoiceIndex = value;
                SetChoiceByIndex(value);
            }
        }
        int defaultChoiceIndex;

        /// <summary>
        /// No change check: every set goes through UpdatePrefixTextValue, and the first non-empty
        /// value becomes the fixed hint text.
        /// </summary>
        [UxmlAttribute]
        public string PrefixTextValue
        {
            get => prefixTextValue;
            set
            {
                prefixTextValue = value;
                UpdatePrefixTextValue(value);
            }
        }
        string prefixTextValue;

        [UxmlAttribute]
        public bool IsPrefixTextPositionedRight
        {
            get => isPrefixTextPositionedRight;
            set
            {
                if (isPrefixTextPositionedRight != value)
                {
                    isPrefixTextPositionedRight = value;
                    // After the removal the icon sits at 0 and the field's first own child at 1,
                    // so inserting at 2 places the prefix text just after that child. Only the
                    // true case moves the element.
                    if (isPrefixTextPositionedRight)
                    {
                        container.Remove(prefixText);
                        container.Insert(2, prefixText);
                    }
                }
            }
        }
        bool isPrefixTextPositionedRight;

        /// <summary>
        /// Height and the width attributes take whole pixel numbers; empty or "0" means auto.
        /// </summary>
        [UxmlAttribute]
        public string Height
        {
            get => height;
            set
            {
                if (height != value)
                {
                    height = value;
                    UpdateHeight();
                }
            }
        }
        string height;

        [UxmlAttribute]
        public string Width
        {
            get => width;
            set
            {
                if (width != value)
                {
                    width = value;
                    UpdateWidth();
                }
            }
        }
        string width;

        [UxmlAttribute]
        public string MinWidth
        {
            get => minWidth;
            set
            {
                if (minWidth != value)
                {
                    minWidth = value;
                    UpdateMinWidth();
                }
            }
        }
        string minWidth;

        [UxmlAttribute]
        public string MaxWidth
        {
            get => maxWidth;
            set
            {
                if (maxWidth != value)
                {
                    maxWidth = value;
                    UpdateMaxWidth();
                }
            }
        }
        string maxWidth;

        /// <summary>
        /// These three util-button attributes are only stored; AddUtilButton reads them each time a
        /// popup opens.
        /// </summary>
        [UxmlAttribute]
        public bool HasUtilButton
        {
            get => hasUtilButton;
            set
            {
                if (hasUtilButton != value)
                {
                    hasUtilButton = value;
                }
            }
        }
        bool hasUtilButton;

        [UxmlAttribute]
        public string UtilButtonText
        {
            get => utilButtonText;
            set
            {
                if (utilButtonText != value)
                {
                    utilButtonText = value;
                }
            }
        }
        string utilButtonText;

        [UxmlAttribute]
        public string UtilButtonIconPath
        {
            get => utilButtonIconPath;
            set
            {
                if (utilButtonIconPath != value)
                {
                    utilButtonIconPath = value;
                }
            }
        }
        string utilButtonIconPath;

        /// <summary>
        /// Private and hidden in the inspector; it sets the path of the icon shown in the input
        /// row.
        /// </summary>
        [UxmlAttribute, HideInInspector]
        private string DropdownIconPath
        {
            get => dropdownIconPath;
            set
            {
                if (dropdownIconPath != value)
                {
                    dropdownIconPath = value;
                    dropdownIcon.Path = value;
                }
            }
        }
        string dropdownIconPath;
        /// <summary>
        /// Shows the icon of the selected choice when HasChoiceIcon is on.
        /// </summary>
        readonly Icon dropdownIcon;

        /// <summary>
        /// When true, the prefix text shows the selected choice or the typed search text, and
        /// SetSelectedChoiceVisibility no longer touches the field's own text.
        /// </summary>
        [UxmlAttribute]
        public bool KeepInputTextAsSelectedChoice
        {
            get => keepInputTextAsSelectedChoice;
            set
            {
                if (keepInputTextAsSelectedChoice != value)
                {
                    keepInputTextAsSelectedChoice = value;
                    EnableInClassList(inputTextOverrideClassName, value);
                }
            }
        }
        bool keepInputTextAsSelectedChoice;

        /// <summary>
        /// Only turning this on runs SetupIcons; turning it off just removes the modifier class.
        /// </summary>
        [UxmlAttribute]
        public bool HasChoiceIcon
        {
            get => hasChoiceIcon;
            set
            {
                if (hasChoiceIcon != value)
                {
                    hasChoiceIcon = value;
                    EnableInClassList(hasChoiceIconClassName, value);
                    if (hasChoiceIcon)
                    {
                        SetupIcons();
                    }
                }
            }
        }
        bool hasChoiceIcon;

        /// <summary>
        /// Used for a choice whose text has no entry in ChoicesIcons.
        /// </summary>
        [UxmlAttribute]
        public string ChoiceFallbackIconPath
        {
            get => choiceFallbackIconPath;
            set
            {
                if (choiceFallbackIconPath != value)
                {
                    choiceFallbackIconPath = value;
                }
            }
        }
        string choiceFallbackIconPath = WORKSPACE_ICON_DEFAULT_PATH;

        #endregion

        /// <summary>
        /// Keyed by choice text; lookups need an exact match, including spaces.
        /// </summary>
        public Dictionary<string, Texture2D> ChoicesIcons = new();

        public DropdownApp()
        {
            Dropdown = new();
            Dropdown.AddToClassList(UssClassName);

            prefixLabel = Dropdown.labelElement;
            prefixLabel.AddToClassList(prefixLabelClassName);

            // The second element the query returns is taken as the input row; the popup text
            // element is looked up inside it.
            container = Dropdown.Query<VisualElement>().AtIndex(1);

            popupTextElement = container.Q<VisualElement>(className: UNITY_TEXT_ELEMENT_CLASS_NAME);

            // Picking is ignored so presses on the prefix text reach the dropdown beneath it.
            prefixText = new() { pickingMode = PickingMode.Ignore };
            prefixText.AddToClassList(prefixTextClassName);
            container.Insert(0, prefixText);

            // Both elements are inserted at index 0, so the icon ends up first and the prefix text
            // second; the prefix text stays hidden until UpdatePrefixTextValue shows it.
            dropdownIcon = new()
            {
                Variant = Icon.Variants.Small,
                Path = string.Empty,
                pickingMode = PickingMode.Ignore
            };
            dropdownIcon.AddToClassList(iconClassName);
            container.Insert(0, dropdownIcon);
            prefixText.Hide();

            Add(Dropdown);

            // The popup is built during the press, so the search for it is scheduled for a later
            // scheduler update; the choice contents then ignore picking and presses on them fall
            // to the item underneath.
            Dropdown.RegisterCallback<PointerDownEvent>(_ =>
            {
                schedule.Execute(() =>
                {
                    if (GetRootDropdownPopup() is VisualElement rootEl)
                        SetChoicesContentPickingModeIgnore(rootEl);
                });
            });

            AddToClassList(UssClassNameCustomDropdown);

            // Empty values are skipped, so ResetValues can clear Dropdown.value without this
            // handler touching the prefix text or icon.
            Dropdown.RegisterValueChangedCallback(evt =>
            {
                if (evt.newValue.IsNullOrEmpty())
                    return;

                if (KeepInputTextAsSelectedChoice)
                    UpdatePrefixTextValue(evt.newValue.Trim());

                FindAndSetDropdownIcon(evt.newValue.Trim());
            });
        }

        /// <summary>
        /// With HasChoiceIcon on, a key found in ChoicesIcons sets the texture; otherwise the
        /// fallback path is used. For key "Home" with no entry, the icon loads
        /// ChoiceFallbackIconPath.
        /// </summary>
        public void FindAndSetDropdownIcon(string key)
        {
            if (!HasChoiceIcon) return;

            if (ChoicesIcons.TryGetValue(key, out Texture2D icon))
            {
                dropdownIcon.IconTexture = icon;
            }
            else
            {
                dropdownIcon.Path = ChoiceFallbackIconPath;
            }
        }

        /// <summary>
        /// Called when AllowSearch, AllowTooltip or HasChoiceIcon changes; it decides which trigger
        /// opens OnOpenDropdownMenu and whether InputApp sits in the input row.
        /// </summary>
        private void SetupIcons()
        {
            if (allowSearch || allowTooltip)
            {
                // InputApp is built at most once; while it exists this branch changes nothing.
                if (InputApp is not null) return;

                // The query builder converts to its first match, or null when the field has no
                // input element.
                VisualElement dropdownCurrentValueEl = Dropdown?.Query(className: dropdownInputClassName);
                if (dropdownCurrentValueEl is null) return;

                InputApp = new InputField();
                if (allowSearch)
                {
                    InputApp.IconPrefixPath = INPUT_APP_ICON_PREFIX_PATH;
                    InputApp.IconSize = Icon.Variants.Small;
                    InputApp.AddToClassList(inputSearchClassName);
                    InputApp.SetEnabled(true);
                }
                else
                {
                    // With tooltips but no search, the input is added hidden and only serves
                    // SetChoiceByIndex and ResetValues.
                    InputApp.Hide();
                }
                dropdownCurrentValueEl.Add(InputApp);

                if (allowSearch)
                {
                    // With search, the popup setup runs whenever the input's layout changes to a
                    // positive width and height, instead of on a pointer press.
                    InputApp.RegisterCallback<GeometryChangedEvent>(RegisterSearchInputEvent, TrickleDown.TrickleDown);
                    return;
                }
                else if (allowTooltip)
                {
                    // Tooltip-only mode sets up the popup on each pointer press on the dropdown.
                    Dropdown?.RegisterCallback<PointerDownEvent>(_ =>
                    {
                        OnOpenDropdownMenu();
                    });
                    return;
                }
            }
            else
            {
                // Add dropdown icon if was specified
                if (InputApp is null && hasChoiceIcon)
                {
                    // With neither search nor tooltips, a pointer press still has to open the
                    // setup so choice icons get added.
                    Dropdown?.RegisterCallback<PointerDownEvent>(_ =>
                    {
                        OnOpenDropdownMenu();
                    });
                    return;
                }

                // Search and tooltips are both off, so an existing input is taken out of the row
                // and its geometry trigger removed.
                if (InputApp is not null)
                {
                    VisualElement dropdownCurrentValueEl = Dropdown?.Query(className: dropdownInputClassName);
                    if (dropdownCurrentValueEl is not null && dropdownCurrentValueEl.Contains(InputApp))
                    {
                        dropdownCurrentValueEl.Remove(InputApp);
                        InputApp.UnregisterCallback<GeometryChangedEvent>(RegisterSearchInputEvent, TrickleDown.TrickleDown);
                    }
                }
            }
        }

        /// <summary>
        /// A rectangle with zero width or height is ignored, so a hidden or collapsed input does
        /// not trigger popup setup.
        /// </summary>
        private void RegisterSearchInputEvent(GeometryChangedEvent evt)
        {
            if (evt.newRect is Rect rect && rect.width > 0 && rect.height > 0)
                OnOpenDropdownMenu();
        }

        /// <summary>
        /// Runs when the popup root leaves the panel; the close counts as a util-button click only
        /// if the flag was set by hover or click.
        /// </summary>
        private void OnCloseDropdownMenu()
        {
            if (isUtilButtonPreviouslyHovered)
            {
                isUtilButtonPreviouslyHovered = false;
                EvtUtilButtonClicked();
            }
        }

        /// <summary>
        /// Raises EvtDropdownOpen at once, then does the popup work 10 ms later, when the popup
        /// elements can be queried.
        /// </summary>
        private void OnOpenDropdownMenu()
        {
            EvtDropdownOpen();
            schedule.Execute(() =>
            {
                ChoicesSetup();

                if (hasUtilButton)
                    AddUtilButton();
                // This time is the minimum possible for the UI to build the dropdown HTML elements to them be query able
            }).StartingIn(10);
        }

        /// <summary>
        /// Adds the util button to the popup's outer container; does nothing when no popup is
        /// found.
        /// </summary>
        private void AddUtilButton()
        {
            if (GetRootDropdownPopup() is not VisualElement rootDropdownPopup) return;

            // One util button per popup: a second opening trigger on the same popup finds it and
            // stops.
            if (rootDropdownPopup.Q<CustomButton>(className: utilButtonClassName) is not null) return;

            CustomButton utilButton = new()
            {
                Variant = CustomButton.ButtonVariants.GHOST,
                IconPath = UtilButtonIconPath,
                Text = UtilButtonText
            };

            utilButton.AddToClassList(utilButtonClassName);

            utilButton.RegisterCallback<MouseEnterEvent>(_ => { isUtilButtonPreviouslyHovered = true; });
            utilButton.RegisterCallback<MouseLeaveEvent>(_ => { isUtilButtonPreviouslyHovered = false; });
            // A click that reaches the button without a hover before it (touch, or a list left
            // open) counts too: it closes the list, and the close reports the util button.
            utilButton.name = utilButtonClassName;
            utilButton.Button.clicked += () =>
            {
                isUtilButtonPreviouslyHovered = true;
                // Removing the popup detaches it from the panel, which fires the
                // DetachFromPanelEvent handler registered in ChoicesSetup and so raises
                // EvtUtilButtonClicked.
                rootDropdownPopup.RemoveFromHierarchy();
            };

            rootDropdownPopup.Q(className: dropdownContainerOuterClassName)?.Add(utilButton);
        }

        /// <summary>
        /// Returns the first element in the panel with Unity's base dropdown class, or null when
        /// this element is not on a panel.
        /// </summary>
        private VisualElement GetRootDropdownPopup()
        {
            VisualElement rootDropdownPopup = panel?.visualTree?.Query(className: dropdownBaseRootClassName);
            return rootDropdownPopup;
        }

        /// <summary>
        /// Each key press stops the pending filter run before starting a new one, so with the
        /// half-second wait in FilterChoices only the last text typed in a quick burst gets
        /// filtered.
        /// </summary>
        private void KeyDownSearchDropdown(KeyDownEvent keyDownEvent, VisualElement dropdownContainerEl, List<VisualElement> dropdownOptionsEls)
        {
            IEnumerator tempCoRoutine = searchCoRoutineDebounce;
            if (tempCoRoutine is not null)
                tempCoRoutine.StopAsCoroutine();

            // A key that yields no text leaves the pending run stopped and starts none.
            if (InputField.ManuallyHandleSingleLineKeyDownEvent(keyDownEvent, InputApp.TextField) is not string inputFieldValue)
                return;

            InputApp.SetDefaultStringWithoutNotify(inputFieldValue);
            if (KeepInputTextAsSelectedChoice)
                UpdatePrefixTextValue(inputFieldValue);

            // The container and option list are the ones captured when this popup was set up.
            searchCoRoutineDebounce = FilterChoices(dropdownOptionsEls, dropdownContainerEl, inputFieldValue);
            searchCoRoutineDebounce.StartAsCoroutine();
        }

        private void RegisterKeyDownEventInputSearch(VisualElement dropdownRootEl, VisualElement dropdownContainerEl, List<VisualElement> dropdownOptionsEls)
        {
            // The handler registered before is kept so it can be removed, leaving only one
            // handler on the popup root.
            if (keyDownSearchCallback is not null)
                dropdownRootEl.UnregisterCallback(keyDownSearchCallback);

            keyDownSearchCallback = evt =>
            {
                KeyDownSearchDropdown(evt, dropdownContainerEl, dropdownOptionsEls);
            };
            dropdownRootEl.RegisterCallback(keyDownSearchCallback);
        }

        /// <summary>
        /// Adds one icon per option; options that already have a choice icon are skipped, so
        /// repeated setup on the same popup adds none twice.
        /// </summary>
        private void AddChoicesIcon(List<VisualElement> dropdownOptionsEls)
        {
            dropdownOptionsEls.ForEach(item =>
            {
                if (item.Query<Icon>().ToList().Any(queriedIcon => queriedIcon.ClassListContains(CHOICE_ICON_CLASS_NAME)))
                    return;

                Label dropdownChoiceText = item.Query<Label>(className: dropdownChoiceLabelClassName);
                Icon dropdowOptionIcon;
                // The option's label text is the lookup key; on a miss the option gets
                // ChoiceFallbackIconPath.
                if (ChoicesIcons.TryGetValue(dropdownChoiceText.text, out Texture2D icon))
                {
                    dropdowOptionIcon = new()
                    {
                        IconTexture = icon,
                        pickingMode = PickingMode.Ignore
                    };
                }
                else
                {
                    dropdowOptionIcon = new()
                    {
                        Path = ChoiceFallbackIconPath,
                        pickingMode = PickingMode.Ignore
                    };
                }
                dropdowOptionIcon.AddToClassList(CHOICE_ICON_CLASS_NAME);
                item.Add(dropdowOptionIcon);
            });
        }

        /// <summary>
        /// Passes each option's position in popup order, so only the first option gets the
        /// first-tooltip modifier.
        /// </summary>
        private static void InitDropdownTooltip(List<VisualElement> dropdownOptionsEls)
        {
            int elIndex = 0;
            dropdownOptionsEls.ForEach(item =>
            {
                Label dropdownChoiceText = item.Query<Label>(className: dropdownChoiceLabelClassName);
                TooltipHandle(item, dropdownChoiceText, elIndex);
                elIndex++;
            });
        }

        /// <summary>
        /// Creates the tooltip only if the option has none, so repeated calls just update the
        /// first-tooltip modifier.
        /// </summary>
        private static void TooltipHandle(VisualElement parent, Label dropdownText, int currentIndex)
        {
            VisualElement tooltipOptions = parent.Query(className: tooltipClassName);

            if (tooltipOptions is null)
            {
                tooltipOptions = new VisualElement();
                CustomLabel customLabel = new()
                {
                    value = dropdownText.text.Trim()
                };

                tooltipOptions.AddToClassList(tooltipClassName);
                tooltipOptions.Add(customLabel);
                parent.Add(tooltipOptions);
            }

            // Index 0 gains the modifier and every other index loses it; when called from
            // FilterChoices the index counts only visible matches, so the first shown option
            // carries it.
            if (currentIndex == 0)
            {
                if (!tooltipOptions.ClassListContains(tooltipFirstClassName))
                    tooltipOptions.AddToClassList(tooltipFirstClassName);
            }
            else
            {
                if (tooltipOptions.ClassListContains(tooltipFirstClassName))
                    tooltipOptions.RemoveFromClassList(tooltipFirstClassName);
            }
        }

        /// <summary>
        /// Runs as a coroutine: it waits half a second, then shows the options whose label text is
        /// among the matching choices and hides the rest.
        /// </summary>
        private IEnumerator FilterChoices(List<VisualElement> dropdownOptionsElement, VisualElement dropdownContainer, string value)
        {
            yield return new WaitForSeconds(0.5f);
            int tooltipIndex = 0;
            if (CustomSearchController != null)
            {

                // The search text is reported before the local filtering, so listeners see every
                // filtered value.
                EvtCustomSearch?.Invoke(value);

                List<string> options = new();
                Dropdown.choices.ForEach(choice =>
                {
                    options.Add($"{choice}");
                });

                // An empty search keeps every choice; otherwise both sides are lowercased before
                // being passed to CheckKeywordMatch.
                List<string> filterOptions = options.FindAll(e => CustomSearchController.CheckKeywordMatch(e.ToLower(), value.ToLower()) || string.IsNullOrEmpty(value));

                dropdownOptionsElement.ForEach(item =>
                {
                    Label dropdownChoiceText = item.Query<Label>(className: dropdownChoiceLabelClassName);

                    if (filterOptions.Contains(dropdownChoiceText.text))
                    {
                        if (allowTooltip)
                        {
                            TooltipHandle(item, dropdownChoiceText, tooltipIndex);
                            tooltipIndex++;
                        }

                        item.Show();
                    }
                    else
                    {
                        item.Hide();
                    }
                });

                // Height returns to auto so the container shrinks or grows to fit the options
                // still shown.
                dropdownContainer.style.height = StyleKeyword.Auto;
            }
            else
            {
                List<string> options = new();
                Dropdown.choices.ForEach(choice =>
                {
                    Logger.LogDebug($"{choice}" + DateTime.Now);
                    options.Add($"{choice}");
                });

                // Case-insensitive substring match. With choices "Cart", "Arm", "Box" and value
                // "AR", "cart" and "arm" contain "ar" and stay shown, "box" is hidden; an empty
                // value matches all.
                List<string> filterOptions = options.FindAll(e => e.ToLower().Contains(value.ToLower()));

                dropdownOptionsElement.ForEach(item =>
                {
                    Label dropdownChoiceText = item.Query<Label>(className: dropdownChoiceLabelClassName);

                    if (filterOptions.Contains(dropdownChoiceText.text))
                    {
                        if (allowTooltip)
                        {
                            TooltipHandle(item, dropdownChoiceText, tooltipIndex);
                            tooltipIndex++;
                        }
                        item.Show();
                    }
                    else
                    {
                        item.Hide();
                    }
                });

                dropdownContainer.style.height = StyleKeyword.Auto;
            }
        }

        private void ChoicesSetup()
        {
            if (GetRootDropdownPopup() is not VisualElement rootDropdown) return;

            // Handle the register callback in which to close the util button
            rootDropdown.RegisterCallback<DetachFromPanelEvent>(_ => OnCloseDropdownMenu());

            // The container of the elements that cover all the shown elements on the popup dropdown
            VisualElement dropdownContainer = rootDropdown.Query(className: dropdownContainerOuterClassName);

            // Tha list of element that contains the choices that the dropdown shows in the popup
            List<VisualElement> dropdownOptionElements = rootDropdown.Query(className: dropdownChoiceClassName).ToList();

            // Tooltip setup queries the popup again on its own and adds a tooltip to each option.
            if (allowTooltip)
                DropdownToolTipRegisterEvent();

            // The key handler goes on the popup root, so typing while the popup is open reaches
            // the search.
            if (allowSearch)
                RegisterKeyDownEventInputSearch(rootDropdown, dropdownContainer, dropdownOptionElements);

            if (HasChoiceIcon)
                AddChoicesIcon(dropdownOptionElements);
        }

        /// <summary>
        /// Sets every choice content element to ignore picking.
        /// </summary>
        private static void SetChoicesContentPickingModeIgnore(VisualElement dropdownRootEl)
        {
            UQueryBuilder<VisualElement> choicesContent = dropdownRootEl.Query(className: dropdownChoiceContentClassName);
            foreach (VisualElement element in choicesContent.ToList())
            {
                element.pickingMode = PickingMode.Ignore;
            }
        }

        private void DropdownToolTipRegisterEvent()
        {
            if (GetRootDropdownPopup() is not VisualElement rootDropdown) return;

            List<VisualElement> dropdownOptions = rootDropdown.Query(className: dropdownChoiceClassName).ToList();

            InitDropdownTooltip(dropdownOptions);
        }

        private void UpdateDropdownId()
        {
            // An empty id falls back to DEFAULT_ID.
            Dropdown.name = id != "" ? id : DEFAULT_ID;
        }

        private void UpdateChoices()
        {
            if (choices != string.Empty)
            {
                // Splits on commas without trimming: "Red, Green" gives "Red" and " Green", and
                // the space stays in the choice text used for matching and icon lookup.
                List<string> choicesList = choices.Split(',').ToList<string>();
                Dropdown.choices = choicesList;
                SetChoiceByIndex(DefaultChoiceIndex);
            }
            else
            {
                // An empty string clears the choices; Dropdown.value is left as it was.
                Dropdown.choices.Clear();
            }
        }

        private void UpdateWidth()
        {
            if (!string.IsNullOrEmpty(width) && width != "0")
            {
                // Empty or "0" means auto; other values must parse as a whole number, so "120"
                // gives 120 pixels and "120px" throws a FormatException from int.Parse.
                Dropdown.style.width = int.Parse(width);
            }
            else
            {
                Dropdown.style.width = StyleKeyword.Auto;
            }
        }

        private void UpdateMinWidth()
        {
            if (!string.IsNullOrEmpty(minWidth) && minWidth != "0")
            {
                Dropdown.style.minWidth = int.Parse(minWidth);
            }
            else
            {
                Dropdown.style.minWidth = StyleKeyword.Auto;
            }
        }

        private void UpdateMaxWidth()
        {
            if (!string.IsNullOrEmpty(maxWidth) && maxWidth != "0")
            {
                Dropdown.style.maxWidth = int.Parse(maxWidth);
            }
            else
            {
                Dropdown.style.maxWidth = StyleKeyword.Auto;
            }
        }

        private void UpdateHeight()
        {
            if (!string.IsNullOrEmpty(height) && height != "0")
            {
                Dropdown.style.height = int.Parse(height);
            }
            else
            {
                Dropdown.style.height = StyleKeyword.Auto;
            }
        }

        /// <summary>
        /// With no choices nothing happens. An index outside the range falls back to the first
        /// choice: with three choices, 5 or -1 both select choice 0.
        /// </summary>
        private void SetChoiceByIndex(int choiceIndex)
        {
            if (Dropdown.choices.Count == 0) return;

            if (choiceIndex < 0 || choiceIndex >= Dropdown.choices.Count)
            {
                Dropdown.value = Dropdown.choices[0];
                // The input text is set without sending a change event, so the search does not
                // run.
                if (InputApp is not null)
                    InputApp.SetValueWithoutNotify(Dropdown.choices[0]);
            }
            else
            {
                Dropdown.value = Dropdown.choices[choiceIndex];
                if (InputApp is not null)
                    InputApp.SetValueWithoutNotify(Dropdown.choices[choiceIndex]);
            }

            // The icon is refreshed here as well as in the value-changed handler.
            if (hasChoiceIcon)
                FindAndSetDropdownIcon(Dropdown.value);
        }

        /// <summary>
        /// The first non-empty value becomes originalPrefixText and never changes after that; the
        /// hint modifier marks the text while it still equals that value.
        /// </summary>
        private void UpdatePrefixTextValue(string value)
        {
            if (string.IsNullOrEmpty(originalPrefixText))
                originalPrefixText = value;


            // Example: PrefixTextValue "Search" sets the hint, selecting "Cats" with
            // KeepInputTextAsSelectedChoice shows "Cats" without the hint, and an empty value puts
            // "Search" back.
            if (value != string.Empty)
            {
                prefixText.text = value;
                prefixText.Show();
                prefixText.EnableInClassList(prefixTextHintClassName, value == originalPrefixText);
            }
            else
            {
                // This branch restores only the text; visibility and the hint modifier keep their
                // last state.
                prefixText.text = originalPrefixText;
            }
        }

        /// <summary>
        /// Expects InputApp to exist, which SetupIcons creates only when search or tooltips are
        /// allowed.
        /// </summary>
        public void ResetValues()
        {
            UpdatePrefixTextValue(string.Empty);
            InputApp.value = string.Empty;
            Dropdown.value = string.Empty;
        }

        public void SetPrefixTextVisibility(bool visibility)
        {
            prefixText.SetVisible(visibility);
            // The width check runs on a later scheduler update, after the visibility change has
            // been applied.
            schedule.Execute(ContractSizeIfAllTextAreHidden);
        }

        public void SetSelectedChoiceVisibility(bool visibility)
        {
            // With KeepInputTextAsSelectedChoice the prefix text already shows the selection, so
            // the field's own text is left as is.
            if (!KeepInputTextAsSelectedChoice)
                popupTextElement.SetVisible(visibility);

            schedule.Execute(ContractSizeIfAllTextAreHidden);
        }

        /// <summary>
        /// When both texts are hidden, only the icon and arrow remain, so the element's max width
        /// is capped at 40; otherwise the cap is removed.
        /// </summary>
        private void ContractSizeIfAllTextAreHidden()
        {
            if (!prefixText.IsVisible() &&
                !popupTextElement.IsVisible())
                style.maxWidth = 40f;
            else
                style.maxWidth = StyleKeyword.None;
        }
    }
}
