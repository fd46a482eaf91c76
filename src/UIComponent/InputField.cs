/*
 * Builds a composite text input from a label, a prefix icon, an inner TextField and a trailing
 * CustomButton, all configurable from UXML attributes. When the TEXT_HINT_CLASS_NAME class is on
 * the inner field, its text is a placeholder rather than a value. Focus-in clears the hint and
 * focus-out submits, reverts or restores it. The last submitted text is kept in submittedValue,
 * and EvtOnTextSubmitted fires only when that text changes. The trailing button can serve as a
 * plain action button or as a mask toggle for passwords. A static key-down helper edits a
 * single-line TextField by hand and uses shared timing state to filter repeated key events.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using System.Text.RegularExpressions;
using System.Collections;
using Dravinor.Tasks;

namespace Dravinor.UIComponent {
    [UxmlElement]
    internal partial class InputField : VisualElement, INotifyValueChanged<string> {
        /// <summary>
        /// Selects whether the trailing ButtonApp is shown; DEFAULT hides it and BUTTON shows it
        /// (see UpdateVariant).
        /// </summary>
        public enum TextFieldVariants
        {
            DEFAULT,
            BUTTON
        }

        /// <summary>
        /// Chooses which input filter InputValueType's setter attaches to the inner TextField;
        /// STRING attaches none.
        /// </summary>
        public enum ValueType
        {
            STRING,
            INTEGER,
            FLOAT
        }

        /// <summary>
        /// Root USS class; the BEM-style modifier and element class names below are all derived
        /// from it by suffixing.
        /// </summary>
        public new static readonly string UssClassName = "input-field";
        private static readonly string multilineClassName = UssClassName + "--multiline";
        private static readonly string passwordInputFieldClassName = UssClassName + "--password";
        private static readonly string textEllipsisClassName = UssClassName + "--ellipsis";
        private static readonly string prefixLabelClassName = UssClassName + "__prefix-label";
        private static readonly string inputTextFieldClassName = UssClassName + "__text-field";
        private static readonly string iconPrefixClassName = UssClassName + "__icon";

        /// <summary>
        /// Inner field that holds both the real text and the hint text; every property below pushes
        /// its state into it or into its children.
        /// </summary>
        public readonly TextField TextField;
        /// <summary>
        /// Shared by the BUTTON variant and the password eye toggle, so Variant, IsPasswordField
        /// and Icon all write to the same button and the last one set wins.
        /// </summary>
        public readonly CustomButton ButtonApp;
        private readonly Icon IconPrefix;
        private readonly CustomLabel label;

        private const string INPUT_FIELD_CLASS_NAME = "unity-text-element--inner-input-field-component";
        private const string MULTILINE_SCROLLVIEW_CLASS_NAME = "unity-text-element--inner-input-field-component--scroll-view";
        public const string TEXT_HINT_CLASS_NAME = "text-input-hint";
        private const string BORDER_CLASS_NAME = "border__width--2";

        private const string INPUT_EDITABLE_CLASS_NAME = "input-editable";
        private const string INPUT_READONLY_CLASS_NAME = "input-readonly";
        private const string EYE_ON_ICON_PATH = "UI/Icons/Actions/eye";
        /// <summary>
        /// Compared against the difference between consecutive KeyDownEvent timestamps in
        /// ManuallyHandleSingleLineKeyDownEvent.
        /// </summary>
        public const int DOUBLE_INPUT_REGISTRY_TIME_THREDHOLD = 10; //ms
        private const string EYE_OFF_ICON_PATH = "UI/Icons/Actions/eye-off";

        //For uwp platform which fires keydown event twice when a key is held
        private static bool uwpDoubleInputPreventionFlag = false;
        /// <summary>
        /// Static, so the flag above and this timestamp are shared by every InputField and by every
        /// TextField passed to the static key handler.
        /// </summary>
        private static long lastInputTimeStamp = 0;

        /// <summary>
        /// Last text reported through EvtOnTextSubmitted (or set as the default); focus-out
        /// compares against it to decide between submitting, reverting or showing the hint.
        /// </summary>
        private string submittedValue = string.Empty;

        private TextFieldVariants variant;

        /// <summary>
        /// Setting an unchanged value is a no-op, so UpdateVariant runs only on real changes.
        /// </summary>
        [UxmlAttribute]
        public TextFieldVariants Variant
        {
            get => variant;
            set
            {
                if (variant == value)
                {
                    return;
                }

                variant = value;
                UpdateVariant();
            }
        }

        private ValueType inputValueType;

        /// <summary>
        /// Each assignment of INTEGER or FLOAT registers a new value-changed callback on TextField,
        /// and none is unregistered here.
        /// </summary>
        [UxmlAttribute]
        public ValueType InputValueType
        {
            get => inputValueType;
            set
            {
                inputValueType = value;
                switch (inputValueType)
                {
                    case ValueType.STRING:
                        break;
                    case ValueType.INTEGER:
                        // handle register value changed to non-int field 
                        TextField.RegisterValueChangedCallback(evt =>
                        {
                            // Blank text is left untouched, so clearing the field or restoring an
                            // empty hint is not filtered.
                            if (String.IsNullOrWhiteSpace(evt.newValue))
                            {
                                return;
                            }

                            // Keeps digits and minus signs anywhere in the text, e.g. "12a-3"
                            // becomes "12-3"; it does not check that the minus sign is at the
                            // start.
                            TextField.value = Regex.Replace(evt.newValue, "[^0-9-]", "");
                        });
                        break;
                    case ValueType.FLOAT:
                        // handle register value changed to non-int field 
                        TextField.RegisterValueChangedCallback(evt =>
                        {
                            // Non-numeric characters are stripped first, and the match below runs
                            // on the stripped text.
                            var filteredValue = Regex.Replace(evt.newValue, "[^0-9.-]", "");
                            // Accepts an optional leading minus and then digits with an optional
                            // fraction, or a bare fraction such as ".5"; an empty string also
                            // matches because the whole group is optional.
                            var m = Regex.Match(filteredValue, @"^-?(\d+(\.\d*)?|\.\d+)?$");
                            // On a mismatch, one trailing character is removed; when the result
                            // differs, the assignment raises another change, so "1.2.3" is trimmed
                            // to "1.2." and then to "1.2", which matches. An empty filtered string
                            // always matches, so Remove never runs on it.
                            TextField.value = m.Success ? m.Value : filteredValue.Remove(filteredValue.Length - 1);
                        });


                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        private string textHint;

        /// <summary>
        /// Writes the hint straight into TextField.value; it counts as a hint only while
        /// TEXT_HINT_CLASS_NAME is on the field, which the constructor adds.
        /// </summary>
        [UxmlAttribute]
        public string TextHint
        {
            get => textHint;
            set
            {
                textHint = value;
                TextField.value = value;
            }
        }

        private string icon;

        [UxmlAttribute]
        public string Icon
        {
            get => icon;
            set
            {
                if (icon == value)
                {
                    return;
                }

                icon = value;
                // Shares IconPath with the password toggle; SetDefaultPasswordVisibility reads
                // this path back to decide masking.
                ButtonApp.IconPath = value;
            }
        }

        private string maxWidth;

        [UxmlAttribute]
        public string MaxWidth
        {
            get => maxWidth;
            set
            {
                if (maxWidth == value)
                {
                    return;
                }

                maxWidth = value;
                // An empty value or "0" removes the limit; other values must parse as an integer.
                UpddateMaxWidth();
            }
        }

        private string maxHeight;

        [UxmlAttribute]
        public string MaxHeight
        {
            get => maxHeight;
            set
            {
                if (maxHeight == value)
                {
                    return;
                }

                maxHeight = value;

                // Also resizes ButtonApp to the same height (see UpdateMaxHeight).
                UpdateMaxHeight();
            }
        }

        private Icon.Variants iconSize;

        [UxmlAttribute]
        public Icon.Variants IconSize
        {
            get => iconSize;
            set
            {
                if (iconSize == value)
                {
                    return;
                }

                iconSize = value;
                IconPrefix.Variant = value;
            }
        }

        private string labelText;

        [UxmlAttribute]
        public string LabelText
        {
            get => labelText;
            set
            {
                if (labelText == value)
                {
                    return;
                }

                labelText = value;
                label.Text = labelText;
            }
        }

        private CustomLabel.Variants labelVariant;

        [UxmlAttribute]
        public CustomLabel.Variants LabelVariant
        {
            get => labelVariant;
            set
            {
                if (labelVariant == value)
                {
                    return;
                }

                labelVariant = value;
                label.Variant = labelVariant;
            }
        }

        /// <summary>
        /// Read only by SubmitValueIfNotEmptyOrChanged: when true, blanking the field and leaving
        /// it submits an empty string instead of reverting.
        /// </summary>
        private bool canBeEmpty;

        [UxmlAttribute]
        public bool CanBeEmpty
        {
            get => canBeEmpty;
            set
            {
                if (canBeEmpty == value)
                {
                    return;
                }

                canBeEmpty = value;
            }
        }

        private bool isReadonly;

        [UxmlAttribute]
        public bool IsReadonly
        {
            get => isReadonly;
            set
            {
                if (isReadonly == value)
                {
                    return;
                }

                // The editable/readonly classes and the border class are toggled together, so a
                // readonly field loses its border style.
                isReadonly = value;
                TextField.isReadOnly = value;
                TextField.EnableInClassList(INPUT_EDITABLE_CLASS_NAME, !value);
                TextField.EnableInClassList(INPUT_READONLY_CLASS_NAME, value);
                TextField.EnableInClassList(BORDER_CLASS_NAME, !value);
            }
        }

        /// <summary>
        /// When true, every focus-out schedules MakeReadonly, which applies one frame later.
        /// </summary>
        private bool isReadOnlyOnFocusOut;

        [UxmlAttribute]
        public bool IsReadOnlyOnFocusOut
        {
            get => isReadOnlyOnFocusOut;
            set
            {
                if (isReadOnlyOnFocusOut == value)
                {
                    return;
                }
                isReadOnlyOnFocusOut = value;
            }
        }

        private bool multiline;

        [UxmlAttribute]
        public bool Multiline
        {
            get => multiline;
            set
            {
                if (multiline == value)
                {
                    return;
                }

                // Both this setter and Ellipsis write TextField.style.whiteSpace, so whichever is
                // set last decides wrapping.
                multiline = value;
                TextField.multiline = value;
                EnableInClassList(multilineClassName, value);
                if (!value)
                {
                    TextField.style.whiteSpace = WhiteSpace.NoWrap;
                    return;
                }

                // Multiline text wraps and gets an automatic vertical scroller; single-line text
                // (above) does not wrap.
                TextField.style.whiteSpace = WhiteSpace.Normal;
                TextField.verticalScrollerVisibility = ScrollerVisibility.Auto;
            }
        }

        private bool ellipsis;

        [UxmlAttribute]
        public bool Ellipsis
        {
            get => ellipsis;
            set
            {
                if (ellipsis == value)
                {
                    return;
                }

                // Ellipsis needs no-wrap text; turning it off restores Normal wrapping even on a
                // single-line field.
                ellipsis = value;
                if (value)
                {
                    TextField.EnableInClassList(textEllipsisClassName, true);
                    TextField.style.whiteSpace = WhiteSpace.NoWrap;
                    return;
                }

                TextField.EnableInClassList(textEllipsisClassName, false);
                TextField.style.whiteSpace = WhiteSpace.Normal;
            }
        }

        private bool isPasswordField;

        [UxmlAttribute]
        public bool IsPasswordField
        {
            get => isPasswordField;
            set
            {
                if (isPasswordField == value)
                {
                    return;
                }

                // The setter only configures the eye button; masking itself is applied by
                // SetDefaultPasswordVisibility, focus-in, SetDefaultStringWithoutNotify and
                // TogglePasswordString.
                isPasswordField = value;
                EnableInClassList(passwordInputFieldClassName, isPasswordField);
                if (!value)
                {
                    ButtonApp.Hide();
                    ButtonApp.IconPath = string.Empty;
                    return;
                } 
                
                ButtonApp.Show();
                ButtonApp.Variant = CustomButton.ButtonVariants.GHOST;
                ButtonApp.IconPath = EYE_ON_ICON_PATH;
                ButtonApp.Width = string.Empty;
                ButtonApp.Height = string.Empty;
                ButtonApp.IconButton.IconColor = new Color(147f / 255, 147f / 255, 159f / 255f);
                ButtonApp.IconSize = Dravinor.UIComponent.Icon.Variants.Small;
                // A tab index of -1 keeps the eye button out of keyboard tab navigation.
                ButtonApp.Button.tabIndex = -1;
            }
        }

        private bool doesDisableButtonOnEmptyField;

        [UxmlAttribute]
        public bool DoesDisableButtonOnEmptyField
        {
            get => doesDisableButtonOnEmptyField;
            set
            {
                if (doesDisableButtonOnEmptyField == value)
                {
                    return;
                }

                // Turning this on disables the button at once, whatever the text; after that
                // ToggleButtonEnableSelfOnStringEmpty re-evaluates it on each value change.
                doesDisableButtonOnEmptyField = value;
                ButtonApp.Enable = !value;
            }
        }

        /// <summary>
        /// Read by the submit handler added in the constructor: when true (and MaxHeight is set),
        /// each submission also sends a NavigationSubmitEvent to the button.
        /// </summary>
        private bool doesSendClickEventOnKeyboardDownEvent;

        [UxmlAttribute]
        public bool DoesSendClickEventOnKeyboardDownEvent
        {
            get => doesSendClickEventOnKeyboardDownEvent;
            set
            {
                if (doesSendClickEventOnKeyboardDownEvent == value)
                {
                    return;
                }

                doesSendClickEventOnKeyboardDownEvent = value;
            }
        }

        private string iconPrefixPath;
        [UxmlAttribute]
        public string IconPrefixPath
        {
            get => iconPrefixPath;
            set
            {
                if (iconPrefixPath == value)
                {
                    return;
                }

                iconPrefixPath = value;
                IconPrefix.Path = iconPrefixPath;
            }
        }

        private CustomButton.ButtonVariants buttonVariant;

        [UxmlAttribute]
        public CustomButton.ButtonVariants ButtonVariant
        {
            get => buttonVariant;
            set
            {
                if (buttonVariant == value)
                {
                    return;
                }

                buttonVariant = value;
                ButtonApp.Variant = value;
            }
        }

        private string buttonText;

        [UxmlAttribute]
        public string ButtonText
        {
            get => buttonText;
            set {
                if (buttonText == value) {
                    return;
                }

                buttonText = value;
                ButtonApp.Text = value;
            }
        }

        private string buttonId;

        [UxmlAttribute]
        public string ButtonId
        {
            get => buttonId;
            set
            {
                if (buttonId == value) {
                    return;
                }

                buttonId = value;
                ButtonApp.Id = value;
            }
        }

        /// <summary>
        /// The eye-on icon marks the masked state, so a value with the eye-on icon showing is
        /// masked and any other icon leaves the text visible.
        /// </summary>
        private void SetDefaultPasswordVisibility()
        {
            if (!IsPasswordField)
            {
                return;
            }

            TextField.isPasswordField = ButtonApp.IconPath == EYE_ON_ICON_PATH;
        }

        /// <summary>
        /// INotifyValueChanged&lt;string&gt; value; while the hint is showing, the getter reports
        /// an empty string instead of the hint text.
        /// </summary>
        public string value
        {
            get => TextField.ClassListContains(TEXT_HINT_CLASS_NAME) ? string.Empty : TextField.value;
            set { 
                // Captures the first value assigned while nothing has been submitted, so a later
                // focus-out without edits does not resubmit it.
                if (submittedValue == string.Empty) { 
                    submittedValue = value;
                }

                // Assigning a value ends the hint state even if the text is unchanged.
                TextField.RemoveFromClassList(TEXT_HINT_CLASS_NAME);
                if (TextField.value != value)
                {
                    TextField.value = value;
                    SetDefaultPasswordVisibility();
                }

                // Runs on every assignment because an unchanged value raises no change event for
                // the constructor's callback.
                ToggleButtonEnableSelfOnStringEmpty(value);
            }
        }

        /// <summary>
        /// Starts with a no-op handler, so invoking the event never meets a null delegate.
        /// </summary>
        public event Action<string> EvtOnTextSubmitted = (a) => { };

        public InputField()
        {
            AddToClassList(UssClassName);

            // Starts in the hint state with a border and editable styling; a TextHint set from
            // UXML then supplies the placeholder text.
            TextField = new()             {
                label = string.Empty,
                selectAllOnFocus = false,
                selectAllOnMouseUp = false,
                tabIndex = 0,
            };
            TextField.AddToClassList(TEXT_HINT_CLASS_NAME);
            TextField.AddToClassList(BORDER_CLASS_NAME);
            TextField.AddToClassList(INPUT_EDITABLE_CLASS_NAME);

            label = new()
            {
                Variant = CustomLabel.Variants.Body1,
                IconPath = string.Empty,
                Text = string.Empty
            };
            label.AddToClassList(prefixLabelClassName);

            IconPrefix = new();
            IconPrefix.AddToClassList(iconPrefixClassName);

            // isPasswordField is still false at this point, so the button starts as DEFAULT;
            // IsPasswordField switches it to GHOST later.
            ButtonApp = new()
            {
                Width = "150",
                Variant = IsPasswordField ? CustomButton.ButtonVariants.GHOST : CustomButton.ButtonVariants.DEFAULT
            };
            // The prefix icon goes in front of the text input and the button after it, both inside
            // the TextField.
            TextField.Insert(0, IconPrefix);
            TextField.Add(ButtonApp);
            TextField.AddToClassList(inputTextFieldClassName);
            ButtonApp.Hide();

            Add(label);
            Add(TextField);

            // Clicks on ButtonApp always reach TogglePasswordString, which returns early unless
            // this is a password field.
            ButtonApp.Button.clicked += TogglePasswordString;

            // Keeps the button's enabled state in step with user edits; assignments that set an
            // unchanged value are covered by the value setter.
            TextField.RegisterValueChangedCallback(evt => ToggleButtonEnableSelfOnStringEmpty(evt.newValue));

            EvtOnTextSubmitted += ((ignored) =>
            {
                // The click forwarding requires a MaxHeight other than empty or "0", as well as
                // the flag checked below.
                if (string.IsNullOrEmpty(maxHeight) || maxHeight == "0")
                {
                    return; 
                }

                if (!doesSendClickEventOnKeyboardDownEvent) {
                    return;
                }

                // Sends a navigation submit to the button, which UI Toolkit treats as activating
                // it; the event is disposed after dispatch.
                using var evt = new NavigationSubmitEvent { target = ButtonApp.Button };
                ButtonApp.Button.SendEvent(evt);
            });
        }

        /// <summary>
        /// Focus events are handled on bubble-up from inner elements and are stopped here so they
        /// do not reach ancestors.
        /// </summary>
        protected override void HandleEventBubbleUp(EventBase evt)
        {
            base.HandleEventBubbleUp(evt);

            if (evt.eventTypeId == EventBase<FocusOutEvent>.TypeId())
            {
                // Submit runs before the readonly switch, and that switch is itself deferred by a
                // frame.
                SubmitValueIfNotEmptyOrChanged();

                if (isReadOnlyOnFocusOut)
                {
                    MakeReadonly();
                }

                evt.StopPropagation();
                return;
            }

            if (evt.eventTypeId == EventBase<FocusInEvent>.TypeId())
            {
                // A readonly field keeps showing its hint when focused; an editable one swaps the
                // hint for an empty, re-masked field without raising a change event.
                if (TextField.ClassListContains(TEXT_HINT_CLASS_NAME) && !IsReadonly)
                {
                    TextField.RemoveFromClassList(TEXT_HINT_CLASS_NAME);
                    SetDefaultPasswordVisibility();
                    TextField.SetValueWithoutNotify(string.Empty);
                }

                evt.StopPropagation();
            }
        }

        protected override void HandleEventTrickleDown(EventBase evt)
        {
            base.HandleEventTrickleDown(evt);
        }

        #region keyDownHandler

        /// <summary>
        /// Edits a single-line TextField by hand and returns the new text, or null when a repeated
        /// key is dropped. A key arriving at least DOUBLE_INPUT_REGISTRY_TIME_THREDHOLD after the
        /// previous one only arms the static flag. The character of a key arriving inside that
        /// window while the flag is armed is inserted. Example: keys at timestamps 100 and 105 give
        /// a delta of 5, so the second inserts; a third at 108 finds the flag cleared and returns
        /// null.
        /// </summary>
        public static string ManuallyHandleSingleLineKeyDownEvent(KeyDownEvent keyDownEvt, TextField textField, bool doesNotifyOnChange = true) {
            #region handleEvents

            // Propagation is stopped before any edit, so ancestors never receive this key.
            keyDownEvt.StopPropagation();

            Logger.LogDebug($"Character inserted: {keyDownEvt.character} | Flag : {uwpDoubleInputPreventionFlag} | Keycode : {keyDownEvt.keyCode}");

            // Starts from the current text; the cases below may replace it, and the timing block
            // may add to it.
            string newValue = textField.value;

            switch (keyDownEvt.keyCode) {
                //delete -> ctrl + backspace
                case KeyCode.Backspace when (keyDownEvt.ctrlKey): {
                        // With a selection, ctrl+backspace deletes only the selected range; with
                        // none, it clears the whole text and moves the caret to 0.
                        if (textField.textSelection.HasSelection()) {
                            int startIdx = Math.Min(textField.cursorIndex, textField.selectIndex);
                            int endIdx = Math.Max(textField.cursorIndex, textField.selectIndex);
                        
                            newValue = textField.value.Remove(startIdx, endIdx - startIdx);
                            textField.cursorIndex = startIdx;
                            textField.selectIndex = startIdx;
                        }
                        else if (textField.text.Length > 0) {
                            newValue = string.Empty;
                        
                            textField.cursorIndex = 0;
                            textField.selectIndex = 0;
                        }
                        break;
                    }
                // Plain backspace deletes the selection, or the single character before the caret,
                // e.g. "abc" with caret 2 becomes "ac" with caret 1.
                case KeyCode.Backspace: {
                        if (textField.textSelection.HasSelection()) {
                            int startIdx = Math.Min(textField.cursorIndex, textField.selectIndex);
                            int endIdx = Math.Max(textField.cursorIndex, textField.selectIndex);
                        
                            newValue = textField.value.Remove(startIdx, endIdx - startIdx);
                            textField.cursorIndex = startIdx;
                            textField.selectIndex = startIdx;
                        }
                        else if (textField.text.Length > 0 && textField.cursorIndex > 0) {
                            newValue = textField.value.Remove(textField.cursorIndex - 1, 1);
                        
                            textField.cursorIndex -= 1;
                            textField.selectIndex -= 1;
                        }

                        break;
                    }
                // Unshifted left/right arrows move the caret and anchor together by one; with a
                // selection they do nothing here.
                case var _ when !keyDownEvt.shiftKey && (keyDownEvt.keyCode == KeyCode.LeftArrow || keyDownEvt.keyCode == KeyCode.RightArrow):
                    {
                        if (textField.textSelection.HasSelection()) { break; }
                        if (keyDownEvt.keyCode == KeyCode.LeftArrow) {
                            textField.cursorIndex -= 1;
                            textField.selectIndex -= 1;
                        }
                        else {
                            textField.cursorIndex += 1;
                            textField.selectIndex += 1;
                        }

                        break;
                    }
            }

            #endregion

            // The timestamp is updated on every key, including dropped ones, so each delta is
            // measured from the immediately preceding key.
            long deltaTime = keyDownEvt.timestamp - lastInputTimeStamp;
            lastInputTimeStamp = keyDownEvt.timestamp;
            Logger.LogDebug($"deltaTime: {deltaTime}");
            
            if (deltaTime < DOUBLE_INPUT_REGISTRY_TIME_THREDHOLD) {
                //skip if prevention is not armed || character is not typable
                if (!uwpDoubleInputPreventionFlag || keyDownEvt.character == 0) { return null; }

                uwpDoubleInputPreventionFlag = false;
                
                // Tab is consumed for timing but never inserted into the text.
                if (keyDownEvt.keyCode != KeyCode.Tab) {
                    if (textField.textSelection.HasSelection()) {
                        int startIdx = Math.Min(textField.cursorIndex, textField.selectIndex);
                        int endIdx = Math.Max(textField.cursorIndex, textField.selectIndex);

                        // Typing over a selection replaces it with the character and puts the
                        // caret just after it, e.g. selecting "bc" in "abcd" and typing x gives
                        // "axd" with caret 2.
                        newValue = textField.value.Remove(startIdx, endIdx - startIdx).Insert(startIdx, keyDownEvt.character.ToString());
                        textField.cursorIndex = startIdx + 1;
                        textField.selectIndex = startIdx + 1;
                    }
                    else {
                        newValue = textField.value.Insert(textField.cursorIndex, keyDownEvt.character.ToString());
                        textField.cursorIndex += 1;
                        textField.selectIndex += 1;
                    }
                }
            }
            else {
                // A slow key arms the flag, so the next key within the window is accepted.
                uwpDoubleInputPreventionFlag = true;
            }

            // Line breaks are stripped because this helper is for single-line fields.
            newValue = newValue.Replace("\n", string.Empty).Replace("\r", string.Empty);
            if (doesNotifyOnChange) { textField.value = newValue; }
            else { textField.SetValueWithoutNotify(newValue); }
            return newValue;
        }
        #endregion
        #region UI Updates

        /// <summary>
        /// Parses maxWidth as whole pixels; text such as "50%" makes Int32.Parse throw a
        /// FormatException.
        /// </summary>
        private void UpddateMaxWidth()
        {
            if (!string.IsNullOrEmpty(maxWidth) && maxWidth != "0")
            {
                TextField.style.maxWidth = Int32.Parse(maxWidth);
            }
            else
            {
                TextField.style.maxWidth = StyleKeyword.None;
            }
        }

        private void UpdateMaxHeight()
        {
            if (!string.IsNullOrEmpty(maxHeight) && maxHeight != "0")
            {
                TextField.style.maxHeight = Int32.Parse(maxHeight);

                // The button gets the same raw height string, so it matches the field's maximum
                // height.
                ButtonApp.Height = maxHeight;
            }
            else
            {
                TextField.style.maxHeight = StyleKeyword.None;

                ButtonApp.Height = string.Empty;
            }
        }

        private void UpdateVariant()
        {
            if (variant == TextFieldVariants.BUTTON)
            {
                ButtonApp.Show();
            }
            else
            {
                ButtonApp.Hide();
            }
        }
        #endregion

        #region Event on Methods

        private void TogglePasswordString()
        {
            if (!isPasswordField) {
                return;
            }

            // Uses the legacy Input API: while Return or keypad Enter is held, the toggle is
            // skipped, so a button activation during Enter does not flip masking.
            if (Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter)) {
                return;
            }

            // The icon and the masking are switched together so SetDefaultPasswordVisibility can
            // later read the state back from the icon path.
            if (TextField.isPasswordField)
            {
                ButtonApp.IconPath = EYE_OFF_ICON_PATH;
                TextField.isPasswordField = false;
            }
            else
            {
                ButtonApp.IconPath = EYE_ON_ICON_PATH;
                TextField.isPasswordField = true;
            }

            Logger.LogDebug("OnPasswordButton: called");
        }

        /// <summary>
        /// Runs on focus-out. Blank text either submits an empty string (CanBeEmpty), shows the
        /// hint (nothing submitted yet) or reverts to the last submitted text. Non-blank text is
        /// submitted only if it differs from submittedValue. Example: with "abc" submitted and the
        /// field cleared, CanBeEmpty false reverts to "abc" and true submits "" and shows the hint.
        /// </summary>
        private void SubmitValueIfNotEmptyOrChanged()
        {
            // A null value is left alone.
            if (TextField.value == null) { return; }

            // Whitespace-only text counts as blank here, though it does not count as empty in
            // ToggleButtonEnableSelfOnStringEmpty.
            if (TextField.value.Trim() == string.Empty)
            {
                // The hint check prevents a field still showing its placeholder from being
                // submitted as real text.
                if (canBeEmpty && TextField.value != submittedValue && !TextField.ClassListContains(TEXT_HINT_CLASS_NAME))
                {
                    submittedValue = string.Empty;
                    EvtOnTextSubmitted(submittedValue);
                    ClearText();
                    return;
                }

                if (submittedValue == string.Empty)
                {
                    ClearText();
                    return;
                }

                // Restores the last submitted text without raising a change event, so no filters
                // or button callbacks run.
                SetValueWithoutNotify(submittedValue);
                return;
            }

            // The submitted value is stored before the event fires, so handlers see submittedValue
            // already updated.
            if (TextField.value != submittedValue && !TextField.ClassListContains(TEXT_HINT_CLASS_NAME))
            {
                submittedValue = TextField.value;
                EvtOnTextSubmitted(submittedValue);
            }
        }

        /// <summary>
        /// The notified empty assignment first lets value-changed callbacks (such as button
        /// disabling) see an empty field. Then the hint class goes on, masking is dropped so the
        /// hint stays readable, and the hint text is shown silently.
        /// </summary>
        public void ClearText()
        {
            TextField.value = string.Empty;
            TextField.AddToClassList(TEXT_HINT_CLASS_NAME);
            TextField.isPasswordField = false;
            TextField.SetValueWithoutNotify(TextHint);
        }

        /// <summary>
        /// Writes only the inner text: it neither clears the hint class nor updates submittedValue
        /// or the button state.
        /// </summary>
        public void SetValueWithoutNotify(string newValue) {
            TextField.SetValueWithoutNotify(newValue);
        }

        /// <summary>
        /// Clears readonly at once and then focuses, unlike MakeReadonly, which is deferred.
        /// </summary>
        public void MakeEditable(bool doesSelectAll = false)
        {
            IsReadonly = false;
            FocusTextElement(doesSelectAll);
        }

        /// <summary>
        /// Focuses the inner text element, found by a different USS class for multiline and
        /// single-line fields; if none is found, the ?. skips focusing, though SelectAll still
        /// runs.
        /// </summary>
        public void FocusTextElement(bool doesSelectAll = false)
        {
            if (multiline)
            {
                TextField.Q<TextElement>(className: MULTILINE_SCROLLVIEW_CLASS_NAME)?.Focus();
            } else
            {
                TextField.Q<TextElement>(className: INPUT_FIELD_CLASS_NAME)?.Focus();
            }
            
            if (doesSelectAll) { TextField.SelectAll(); }
        }

        public void MakeReadonly()
        {
            // The iterator yields once, so IsReadonly is set a frame after this call rather than
            // in the current focus-out handling.
            DelayedSetTextfieldReadonly().StartAsCoroutine();
        }

        //Toggle between string empty or not
        private void ToggleButtonEnableSelfOnStringEmpty(string value)
        {
            if (doesDisableButtonOnEmptyField && value == string.Empty) {
                ButtonApp.Enable = false;
                return;
            }
            
            ButtonApp.Enable = true;
        }
        #endregion

        /// <summary>
        /// Sets an initial text that counts as already submitted, so leaving the field without
        /// edits fires no EvtOnTextSubmitted.
        /// </summary>
        public void SetDefaultStringWithoutNotify(string defaultString) {
            SetValueWithoutNotify(defaultString);
            submittedValue = defaultString;
            TextField.RemoveFromClassList(TEXT_HINT_CLASS_NAME);
            // A password default starts masked, with the eye-on icon matching that state.
            if (IsPasswordField)
            {
                ButtonApp.IconPath = EYE_ON_ICON_PATH;
                TextField.isPasswordField = true;
            }
            
            ToggleButtonEnableSelfOnStringEmpty(defaultString);
        }

        #region Iterator
        //Suppress readonly colliding with hint
        IEnumerator DelayedSetTextfieldReadonly()
        {
            // Yielding null defers the rest of the iterator by one frame.
            yield return null;
            IsReadonly = true;
        }
        #endregion

        #region util
        /// <summary>
        /// True while the hint is showing or the inner text is exactly empty.
        /// </summary>
        public bool IsEmpty() {
            return TextField.ClassListContains(TEXT_HINT_CLASS_NAME) || value == string.Empty;
        }
        #endregion
    }
}
