// Stand-in for UnityEngine.UIElements.TextElement (Unity UI Toolkit): an element showing text; setting text on an attached element sends ChangeEvent<string>, as in Unity.
namespace UnityEngine.UIElements
{
    public class TextElement : BindableElement, INotifyValueChanged<string>
    {
        public static readonly string ussClassName = "unity-text-element";
        public static readonly string selectableUssClassName = "unity-text-element__selectable";

        string m_Text = string.Empty;

        public TextElement()
        {
            AddToClassList(ussClassName);
        }

        public virtual string text
        {
            get => ((INotifyValueChanged<string>)this).value;
            set => ((INotifyValueChanged<string>)this).value = value;
        }

        string INotifyValueChanged<string>.value
        {
            get => m_Text ?? string.Empty;
            set
            {
                if (m_Text == value) return;
                if (panel != null)
                {
                    var previous = text;
                    ((INotifyValueChanged<string>)this).SetValueWithoutNotify(value);
                    using var evt = ChangeEvent<string>.GetPooled(previous, value);
                    evt.target = this;
                    SendEvent(evt);
                }
                else ((INotifyValueChanged<string>)this).SetValueWithoutNotify(value);
            }
        }

        void INotifyValueChanged<string>.SetValueWithoutNotify(string newValue)
        {
            if (m_Text == newValue) return;
            m_Text = newValue;
            LayoutCalculator.Invalidate();
        }

        // Sets the shown text without any event (used by the built-in controls for their inner text).
        internal void SetTextSilently(string newText) => ((INotifyValueChanged<string>)this).SetValueWithoutNotify(newText);

        public bool enableRichText { get; set; } = true;
        public bool emojiFallbackSupport { get; set; } = true;
        public bool parseEscapeSequences { get; set; }
        public bool displayTooltipWhenElided { get; set; } = true;
        /// <summary>
        /// This stub always reports false, whereas Unity returns true when the shown text is cut
        /// off with an ellipsis.
        /// </summary>
        public bool isElided => false;

        public ITextSelection selection => m_Selection ??= new TextSelection(() => text?.Length ?? 0);
        TextSelection m_Selection;
    }
}
