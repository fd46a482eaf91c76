// Stand-in for UnityEngine.UIElements.Toggle (Unity UI Toolkit): a checkbox bool field; a click flips it and sends ChangeEvent<bool>.
namespace UnityEngine.UIElements
{
    public class Toggle : BaseBoolField
    {
        public new static readonly string ussClassName = "unity-toggle";
        public new static readonly string labelUssClassName = ussClassName + "__label";
        public new static readonly string inputUssClassName = ussClassName + "__input";
        public static readonly string noTextVariantUssClassName = ussClassName + "--no-text";
        public static readonly string checkmarkUssClassName = ussClassName + "__checkmark";
        public static readonly string textUssClassName = ussClassName + "__text";
        public static readonly string mixedValuesUssClassName = ussClassName + "__mixed-values";

        public Toggle() : this(null) { }

        public Toggle(string label) : base(label)
        {
            AddToClassList(ussClassName);
            labelElement.AddToClassList(labelUssClassName);
            visualInput.AddToClassList(inputUssClassName);
            var checkmark = new VisualElement { name = "unity-checkmark", pickingMode = PickingMode.Ignore };
            checkmark.AddToClassList(checkmarkUssClassName);
            // The size Unity's default theme gives the checkmark, so an empty toggle takes room and can be clicked.
            checkmark.style.width = 16;
            checkmark.style.height = 16;
            visualInput.hierarchy.Add(checkmark);
            textLabel.AddToClassList(textUssClassName);
        }
    }
}
