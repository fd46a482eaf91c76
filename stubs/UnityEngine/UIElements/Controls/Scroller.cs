// Stand-in for UnityEngine.UIElements.Scroller (Unity UI Toolkit): a scroll bar with a slider and low/high buttons; its value drives a ScrollView's offset.
using System;

namespace UnityEngine.UIElements
{
    public class Scroller : VisualElement
    {
        public static readonly string ussClassName = "unity-scroller";
        public static readonly string horizontalVariantUssClassName = ussClassName + "--horizontal";
        public static readonly string verticalVariantUssClassName = ussClassName + "--vertical";
        public static readonly string sliderUssClassName = ussClassName + "__slider";
        public static readonly string lowButtonUssClassName = ussClassName + "__low-button";
        public static readonly string highButtonUssClassName = ussClassName + "__high-button";

        public Scroller() : this(0, 0, null) { }

        public Scroller(float lowValue, float highValue, Action<float> valueChanged, SliderDirection direction = SliderDirection.Vertical)
        {
            AddToClassList(ussClassName);
            this.valueChanged = valueChanged;
            slider = new Slider(lowValue, highValue, direction) { name = "unity-slider", focusable = false };
            slider.AddToClassList(sliderUssClassName);
            slider.RegisterValueChangedCallback(e =>
            {
                e.StopPropagation();
                this.valueChanged?.Invoke(e.newValue);
            });
            lowButton = new Button(ScrollPageUp) { name = "unity-low-button", focusable = false };
            lowButton.AddToClassList(lowButtonUssClassName);
            highButton = new Button(ScrollPageDown) { name = "unity-high-button", focusable = false };
            highButton.AddToClassList(highButtonUssClassName);
            hierarchy.Add(lowButton);
            hierarchy.Add(highButton);
            hierarchy.Add(slider);
            this.direction = direction;
        }

        public event Action<float> valueChanged;

        public Slider slider { get; }
        public Button lowButton { get; }
        public Button highButton { get; }

        public float value
        {
            get => slider.value;
            set => slider.value = value;
        }

        public float lowValue
        {
            get => slider.lowValue;
            set => slider.lowValue = value;
        }

        public float highValue
        {
            get => slider.highValue;
            set => slider.highValue = value;
        }

        public SliderDirection direction
        {
            get => slider.direction;
            set
            {
                slider.direction = value;
                EnableInClassList(horizontalVariantUssClassName, value == SliderDirection.Horizontal);
                EnableInClassList(verticalVariantUssClassName, value == SliderDirection.Vertical);
            }
        }

        /// <summary>
        /// Adjust does nothing in this stub; in Unity it resizes the slider's drag handle to the
        /// given fraction.
        /// </summary>
        public void Adjust(float factor) { }

        public void ScrollPageUp() => ScrollPageUp(1f);
        public void ScrollPageDown() => ScrollPageDown(1f);
        public void ScrollPageUp(float factor) => value -= factor * (slider.pageSize > 0 ? slider.pageSize : 20f);
        public void ScrollPageDown(float factor) => value += factor * (slider.pageSize > 0 ? slider.pageSize : 20f);
    }
}
