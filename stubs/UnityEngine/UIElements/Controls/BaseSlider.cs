// Stand-in for UnityEngine.UIElements.BaseSlider<T> (Unity UI Toolkit): a ranged value with Unity's drag container, tracker and dragger elements; values are clamped to the range.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public abstract class BaseSlider<TValueType> : BaseField<TValueType> where TValueType : IComparable<TValueType>
    {
        public new static readonly string ussClassName = "unity-base-slider";
        public new static readonly string labelUssClassName = ussClassName + "__label";
        public new static readonly string inputUssClassName = ussClassName + "__input";
        public static readonly string horizontalVariantUssClassName = ussClassName + "--horizontal";
        public static readonly string verticalVariantUssClassName = ussClassName + "--vertical";
        public static readonly string dragContainerUssClassName = ussClassName + "__drag-container";
        public static readonly string trackerUssClassName = ussClassName + "__tracker";
        public static readonly string draggerUssClassName = ussClassName + "__dragger";
        public static readonly string draggerBorderUssClassName = ussClassName + "__dragger-border";
        public static readonly string textFieldClassName = ussClassName + "__text-field";
        public static readonly string fillUssClassName = ussClassName + "__fill";

        TValueType m_LowValue;
        TValueType m_HighValue;
        SliderDirection m_Direction;
        bool m_ShowInputField;
        TextField m_InputField;

        /// <summary>
        /// No drag, page or key handling is attached, so pointer and keyboard input never change
        /// the value, unlike Unity's slider.
        /// </summary>
        internal BaseSlider(string label, TValueType start, TValueType end, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0)
            : base(label, null)
        {
            AddToClassList(ussClassName);
            labelElement.AddToClassList(labelUssClassName);
            visualInput.AddToClassList(inputUssClassName);
            visualInput.pickingMode = PickingMode.Position;

            dragContainer = new VisualElement { name = "unity-drag-container" };
            dragContainer.AddToClassList(dragContainerUssClassName);
            visualInput.hierarchy.Add(dragContainer);

            trackElement = new VisualElement { name = "unity-tracker", pickingMode = PickingMode.Ignore };
            trackElement.AddToClassList(trackerUssClassName);
            dragContainer.hierarchy.Add(trackElement);

            dragBorderElement = new VisualElement { name = "unity-dragger-border", pickingMode = PickingMode.Ignore };
            dragBorderElement.AddToClassList(draggerBorderUssClassName);
            dragContainer.hierarchy.Add(dragBorderElement);

            dragElement = new VisualElement { name = "unity-dragger", pickingMode = PickingMode.Ignore };
            dragElement.AddToClassList(draggerUssClassName);
            dragContainer.hierarchy.Add(dragElement);

            m_LowValue = start;
            m_HighValue = end;
            this.direction = direction;
            this.pageSize = pageSize;
            rawValue = start;
        }

        internal VisualElement dragContainer { get; }
        internal VisualElement trackElement { get; }
        internal VisualElement dragElement { get; }
        internal VisualElement dragBorderElement { get; }

        public TValueType lowValue
        {
            get => m_LowValue;
            set
            {
                if (EqualityComparer<TValueType>.Default.Equals(m_LowValue, value)) return;
                m_LowValue = value;
                ClampValue();
            }
        }

        public TValueType highValue
        {
            get => m_HighValue;
            set
            {
                if (EqualityComparer<TValueType>.Default.Equals(m_HighValue, value)) return;
                m_HighValue = value;
                ClampValue();
            }
        }

        public TValueType range => SliderRange();

        internal abstract TValueType SliderRange();

        /// <summary>
        /// Only stored: Unity uses it as the step for clicks on the tracker beside the dragger.
        /// </summary>
        public virtual float pageSize { get; set; }

        /// <summary>
        /// Only stored: Unity adds a fill element styled with fillUssClassName when this is true.
        /// </summary>
        public bool fill { get; set; }

        /// <summary>
        /// Only stored: Unity reverses which end of the track holds lowValue.
        /// </summary>
        public bool inverted { get; set; }

        public SliderDirection direction
        {
            get => m_Direction;
            set
            {
                m_Direction = value;
                EnableInClassList(horizontalVariantUssClassName, value == SliderDirection.Horizontal);
                EnableInClassList(verticalVariantUssClassName, value == SliderDirection.Vertical);
            }
        }

        public bool showInputField
        {
            get => m_ShowInputField;
            set
            {
                if (m_ShowInputField == value) return;
                m_ShowInputField = value;
                if (value)
                {
                    m_InputField = new TextField { name = "unity-text-field" };
                    m_InputField.AddToClassList(textFieldClassName);
                    m_InputField.SetValueWithoutNotify(rawValue?.ToString());
                    m_InputField.RegisterValueChangedCallback(evt =>
                    {
                        evt.StopPropagation();
                        if (TryParse(evt.newValue, out var v)) this.value = v;
                    });
                    visualInput.hierarchy.Add(m_InputField);
                }
                else
                {
                    m_InputField?.RemoveFromHierarchy();
                    m_InputField = null;
                }
            }
        }

        internal abstract bool TryParse(string text, out TValueType v);

        TValueType Clamp(TValueType v)
        {
            TValueType lo = m_LowValue, hi = m_HighValue;
            if (lo.CompareTo(hi) > 0) (lo, hi) = (hi, lo);
            if (v.CompareTo(lo) < 0) return lo;
            if (v.CompareTo(hi) > 0) return hi;
            return v;
        }

        void ClampValue() => value = rawValue;

        public override TValueType value
        {
            get => base.value;
            set => base.value = Clamp(value);
        }

        public override void SetValueWithoutNotify(TValueType newValue)
        {
            base.SetValueWithoutNotify(Clamp(newValue));
            m_InputField?.SetValueWithoutNotify(rawValue?.ToString());
        }

        /// <summary>
        /// Empty here; Unity resizes the dragger by this factor.
        /// </summary>
        public void AdjustDragElement(float factor) { }
    }
}
