// Stand-in for UnityEngine.UIElements.SliderInt (Unity UI Toolkit): an int slider.
using System.Globalization;

namespace UnityEngine.UIElements
{
    public class SliderInt : BaseSlider<int>
    {
        public new static readonly string ussClassName = "unity-slider-int";
        public new static readonly string labelUssClassName = ussClassName + "__label";
        public new static readonly string inputUssClassName = ussClassName + "__input";

        public SliderInt() : this(null, 0, 10) { }

        public SliderInt(int start, int end, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0f)
            : this(null, start, end, direction, pageSize) { }

        public SliderInt(string label, int start = 0, int end = 10, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0f)
            : base(label, start, end, direction, pageSize)
        {
            AddToClassList(ussClassName);
            labelElement.AddToClassList(labelUssClassName);
            visualInput.AddToClassList(inputUssClassName);
        }

        internal override int SliderRange() => System.Math.Abs(highValue - lowValue);

        internal override bool TryParse(string text, out int v) =>
            int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out v);
    }
}
