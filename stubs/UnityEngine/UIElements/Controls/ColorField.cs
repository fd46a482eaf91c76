// Stand-in for a runtime ColorField (in Unity, UnityEditor.UIElements.ColorField, editor-only): a Color field that sends ChangeEvent<Color>.
namespace UnityEngine.UIElements
{
    public class ColorField : BaseField<Color>
    {
        public new static readonly string ussClassName = "unity-color-field";
        public new static readonly string labelUssClassName = ussClassName + "__label";
        public new static readonly string inputUssClassName = ussClassName + "__input";

        public ColorField() : this(null) { }

        public ColorField(string label) : base(label, null)
        {
            AddToClassList(ussClassName);
            labelElement.AddToClassList(labelUssClassName);
            visualInput.AddToClassList(inputUssClassName);
            visualInput.pickingMode = PickingMode.Position;
            SetValueWithoutNotify(new Color(0, 0, 0, 1));
        }

        public bool showEyeDropper { get; set; } = true;
        public bool showAlpha { get; set; } = true;
        public bool hdr { get; set; }
    }
}
