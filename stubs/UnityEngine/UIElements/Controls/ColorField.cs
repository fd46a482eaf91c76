// Stand-in for a runtime ColorField (in Unity, UnityEditor.UIElements.ColorField, editor-only): a Color field that sends ChangeEvent<Color>;
// its colour picker is the hex entry that the driver types into.
using System;
using System.Globalization;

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

        /// <summary>
        /// The picker's hex entry: "#RRGGBB" or "#RRGGBBAA" (the # may be left out) sets the colour, with its ChangeEvent&lt;Color&gt;.
        /// </summary>
        internal void PickHex(string hex)
        {
            var digits = hex.Trim().TrimStart('#');
            if ((digits.Length != 6 && digits.Length != 8) || !uint.TryParse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var rgba))
                throw new FormatException($"'{hex}' is not a colour #RRGGBB or #RRGGBBAA");
            if (digits.Length == 6) rgba = rgba << 8 | 0xFF;
            value = new Color32((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba);
        }
    }
}
