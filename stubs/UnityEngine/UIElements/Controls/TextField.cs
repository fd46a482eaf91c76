// Stand-in for UnityEngine.UIElements.TextField (Unity UI Toolkit): a string field; its inner TextElement (unity-text-element--inner-input-field-component) takes focus.
namespace UnityEngine.UIElements
{
    public class TextField : TextInputBaseField<string>
    {
        public new static readonly string ussClassName = "unity-text-field";
        public new static readonly string labelUssClassName = ussClassName + "__label";
        public new static readonly string inputUssClassName = ussClassName + "__input";

        public TextField() : this(null) { }

        public TextField(int maxLength, bool multiline, bool isPasswordField, char maskChar) : this(null, maxLength, multiline, isPasswordField, maskChar) { }

        public TextField(string label) : this(label, -1, false, false, '*') { }

        public TextField(string label, int maxLength, bool multiline, bool isPasswordField, char maskChar)
            : base(label, maxLength, maskChar, null)
        {
            AddToClassList(ussClassName);
            labelElement.AddToClassList(labelUssClassName);
            visualInput.AddToClassList(inputUssClassName);
            this.multiline = multiline;
            this.isPasswordField = isPasswordField;
            SetValueWithoutNotify(string.Empty);
        }

        public bool multiline
        {
            get => multilineInternal;
            set => multilineInternal = value;
        }

        public override string value
        {
            get => base.value ?? string.Empty;
            set => base.value = value;
        }

        public override void SetValueWithoutNotify(string newValue)
        {
            base.SetValueWithoutNotify(newValue ?? string.Empty);
        }

        internal override string ValueToString(string v) => v ?? string.Empty;

        internal override string StringToValue(string s) => s;
    }
}
