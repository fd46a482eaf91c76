// Stand-in for UnityEngine.UIElements.TextInputBaseField<T> (Unity UI Toolkit): a field edited as text, with Unity's inner input and text elements, selection and basic key editing.
using System;

namespace UnityEngine.UIElements
{
    public abstract class TextInputBaseField<TValueType> : BaseField<TValueType>
    {
        public new static readonly string ussClassName = "unity-base-text-field";
        public new static readonly string labelUssClassName = ussClassName + "__label";
        public new static readonly string inputUssClassName = ussClassName + "__input";
        public static readonly string singleLineInputUssClassName = inputUssClassName + "--single-line";
        public static readonly string multilineInputUssClassName = inputUssClassName + "--multiline";
        public static readonly string placeholderUssClassName = ussClassName + "__input--placeholder";
        public static readonly string textInputUssName = "unity-text-input";
        internal const string innerComponentClassName = "unity-text-element--inner-input-field-component";
        internal const string innerScrollViewClassName = "unity-text-element--inner-input-field-component--scroll-view";

        readonly TextElement m_TextElement;
        readonly TextSelection m_Selection;
        bool m_Multiline;
        bool m_IsPasswordField;
        bool m_IsReadOnly;

        protected TextInputBaseField(string label, int maxLength, char maskChar, TextInputBase textInputBase)
            : base(label, textInputBase ?? new TextInputBase())
        {
            AddToClassList(ussClassName);
            labelElement.AddToClassList(labelUssClassName);
            visualInput.AddToClassList(inputUssClassName);
            visualInput.AddToClassList(singleLineInputUssClassName);
            visualInput.name = textInputUssName;
            visualInput.pickingMode = PickingMode.Position;
            this.maxLength = maxLength;
            this.maskChar = maskChar;

            m_TextElement = new TextElement { focusable = true, tabIndex = 0, pickingMode = PickingMode.Position };
            m_TextElement.AddToClassList(innerComponentClassName);
            visualInput.hierarchy.Add(m_TextElement);
            m_Selection = new TextSelection(() => text.Length);
        }

        // The element that holds the text and takes focus.
        internal TextElement textElement => m_TextElement;

        public ITextSelection textSelection => m_Selection;

        public string text
        {
            get => m_TextElement.text ?? string.Empty;
            protected set => m_TextElement.SetTextSilently(value ?? string.Empty);
        }

        public bool isReadOnly
        {
            get => m_IsReadOnly;
            set
            {
                m_IsReadOnly = value;
                EnableInClassList("unity-base-text-field--read-only", value);
            }
        }

        /// <summary>
        /// This stub only stores the flag: the shown text is never masked with maskChar, whereas
        /// Unity shows each character of a password field as the mask character.
        /// </summary>
        public bool isPasswordField
        {
            get => m_IsPasswordField;
            set => m_IsPasswordField = value;
        }

        public char maskChar { get; set; }
        public int maxLength { get; set; }
        /// <summary>
        /// This stub ignores the flag: every edited key applies the new value at once, whereas
        /// Unity waits for Enter or for focus to leave the field before updating a delayed field's
        /// value.
        /// </summary>
        public bool isDelayed { get; set; }
        public bool hideMobileInput { get; set; }
        public bool selectAllOnFocus { get; set; } = true;
        /// <summary>
        /// These mouse options are only stored, because this stub handles no pointer events; Unity
        /// applies them to clicks, double clicks and triple clicks in the field.
        /// </summary>
        public bool selectAllOnMouseUp { get; set; } = true;
        public bool doubleClickSelectsWord { get; set; } = true;
        public bool tripleClickSelectsLine { get; set; } = true;
        public bool autoCorrection { get; set; }
        public bool emojiFallbackSupport { get; set; } = true;
        public ScrollerVisibility verticalScrollerVisibility { get; set; } = ScrollerVisibility.Hidden;

        public int cursorIndex
        {
            get => m_Selection.cursorIndex;
            set => m_Selection.cursorIndex = value;
        }

        public int selectIndex
        {
            get => m_Selection.selectIndex;
            set => m_Selection.selectIndex = value;
        }

        public Vector2 cursorPosition => m_Selection.cursorPosition;

        public void SelectAll() => m_Selection.SelectAll();
        public void SelectNone() => m_Selection.SelectNone();
        public void SelectRange(int cursorIndex, int selectionIndex) => m_Selection.SelectRange(cursorIndex, selectionIndex);

        internal bool multilineInternal
        {
            get => m_Multiline;
            set
            {
                m_Multiline = value;
                visualInput.EnableInClassList(singleLineInputUssClassName, !value);
                visualInput.EnableInClassList(multilineInputUssClassName, value);
                m_TextElement.EnableInClassList(innerScrollViewClassName, value);
            }
        }

        // The text the field shows for a value, and the value a text stands for.
        internal abstract string ValueToString(TValueType v);
        internal abstract TValueType StringToValue(string s);

        internal override void UpdateValueDisplay()
        {
            text = ValueToString(rawValue);
            if (cursorIndex > text.Length || selectIndex > text.Length) SelectRange(text.Length, text.Length);
        }

        // Called by typing: applies the edited text as the new value, with notification.
        internal void ApplyTypedText(string newText)
        {
            if (maxLength >= 0 && newText.Length > maxLength) newText = newText.Substring(0, maxLength);
            value = StringToValue(newText);
        }

        protected override void HandleEventBubbleUp(EventBase evt)
        {
            base.HandleEventBubbleUp(evt);
            if (evt is FocusInEvent && evt.target == m_TextElement && selectAllOnFocus) SelectAll();
            if (evt is KeyDownEvent key && !isReadOnly && (evt.target == m_TextElement || evt.target == this))
            {
                if (EditWithKey(key)) evt.StopPropagation();
            }
        }

        /// <summary>
        /// This stub edits with single keys only. Unity also supports Shift to extend the
        /// selection, and copy, cut and paste, none of which happens here.
        /// </summary>
        bool EditWithKey(KeyDownEvent key)
        {
            var t = text;
            int start = Math.Min(cursorIndex, selectIndex), end = Math.Max(cursorIndex, selectIndex);
            switch (key.keyCode)
            {
                case KeyCode.Backspace:
                    if (end > start) t = t.Remove(start, end - start);
                    else if (start > 0) t = t.Remove(--start, 1);
                    else return true;
                    break;
                case KeyCode.Delete:
                    if (end > start) t = t.Remove(start, end - start);
                    else if (start < t.Length) t = t.Remove(start, 1);
                    else return true;
                    break;
                case KeyCode.LeftArrow:
                    SelectRange(Math.Max(0, cursorIndex - 1), Math.Max(0, cursorIndex - 1));
                    return true;
                case KeyCode.RightArrow:
                    SelectRange(cursorIndex + 1, cursorIndex + 1);
                    return true;
                case KeyCode.Home:
                    SelectRange(0, 0);
                    return true;
                case KeyCode.End:
                    SelectRange(t.Length, t.Length);
                    return true;
                default:
                    char c = key.character;
                    if (key.ctrlKey && key.keyCode == KeyCode.A)
                    {
                        SelectAll();
                        return true;
                    }
                    if (c == '\n' || c == '\r')
                    {
                        if (!m_Multiline) return false;
                        c = '\n';
                    }
                    else if (c == 0 || char.IsControl(c)) return false;
                    t = t.Remove(start, end - start).Insert(start, c.ToString());
                    start++;
                    break;
            }
            ApplyTypedText(t);
            SelectRange(start, start);
            return true;
        }

        // The visual input of a text field.
        public class TextInputBase : VisualElement
        {
        }
    }
}
