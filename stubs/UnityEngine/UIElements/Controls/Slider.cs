// Stand-in for UnityEngine.UIElements.Slider (Unity UI Toolkit): a float slider.
using System.Globalization;

namespace UnityEngine.UIElements
{
    public class Slider : BaseSlider<float>
    {
        public new static readonly string ussClassName = "unity-slider";
        public new static readonly string labelUssClassName = ussClassName + "__label";
        public new static readonly string inputUssClassName = ussClassName + "__input";

        public Slider() : this(null, 0f, 10f) { }

        public Slider(float start, float end, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0f)
            : this(null, start, end, direction, pageSize) { }

        public Slider(string label, float start = 0f, float end = 10f, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0f)
            : base(label, start, end, direction, pageSize)
        {
            AddToClassList(ussClassName);
            labelElement.AddToClassList(labelUssClassName);
            visualInput.AddToClassList(inputUssClassName);
        }

        internal override float SliderRange() => System.Math.Abs(highValue - lowValue);

        internal override bool TryParse(string text, out float v) =>
            float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
    }
}
