// Stand-in for UnityEngine.UIElements.MinMaxSlider (Unity UI Toolkit): a Vector2 range (x = min, y = max) within lowLimit..highLimit.
namespace UnityEngine.UIElements
{
    public class MinMaxSlider : BaseField<Vector2>
    {
        public new static readonly string ussClassName = "unity-min-max-slider";
        public new static readonly string labelUssClassName = ussClassName + "__label";
        public new static readonly string inputUssClassName = ussClassName + "__input";
        public static readonly string trackerUssClassName = ussClassName + "__tracker";
        public static readonly string draggerUssClassName = ussClassName + "__dragger";
        public static readonly string minThumbUssClassName = ussClassName + "__min-thumb";
        public static readonly string maxThumbUssClassName = ussClassName + "__max-thumb";

        float m_LowLimit;
        float m_HighLimit;

        public MinMaxSlider() : this(null) { }

        public MinMaxSlider(float minValue, float maxValue, float minLimit, float maxLimit) : this(null, minValue, maxValue, minLimit, maxLimit) { }

        public MinMaxSlider(string label, float minValue = 0, float maxValue = 10, float minLimit = float.MinValue, float maxLimit = float.MaxValue)
            : base(label, null)
        {
            AddToClassList(ussClassName);
            labelElement.AddToClassList(labelUssClassName);
            visualInput.AddToClassList(inputUssClassName);
            visualInput.pickingMode = PickingMode.Position;
            var tracker = new VisualElement { name = "unity-tracker", pickingMode = PickingMode.Ignore };
            tracker.AddToClassList(trackerUssClassName);
            visualInput.hierarchy.Add(tracker);
            // No pointer or drag handling is attached in this stub, so dragging the thumbs or the
            // range never changes the value, and the thumbs are not positioned from it, unlike
            // Unity, where dragging moves the min, the max or the whole range.
            var dragger = new VisualElement { name = "unity-dragger", pickingMode = PickingMode.Ignore };
            dragger.AddToClassList(draggerUssClassName);
            visualInput.hierarchy.Add(dragger);
            var minThumb = new VisualElement { name = "unity-thumb-min", pickingMode = PickingMode.Ignore };
            minThumb.AddToClassList(minThumbUssClassName);
            dragger.hierarchy.Add(minThumb);
            var maxThumb = new VisualElement { name = "unity-thumb-max", pickingMode = PickingMode.Ignore };
            maxThumb.AddToClassList(maxThumbUssClassName);
            dragger.hierarchy.Add(maxThumb);
            m_LowLimit = minLimit;
            m_HighLimit = maxLimit;
            SetValueWithoutNotify(new Vector2(minValue, maxValue));
        }

        public float minValue
        {
            get => value.x;
            set => base.value = Clamp(new Vector2(value, rawValue.y));
        }

        public float maxValue
        {
            get => value.y;
            set => base.value = Clamp(new Vector2(rawValue.x, value));
        }

        public float range => System.Math.Abs(highLimit - lowLimit);

        public float lowLimit
        {
            get => m_LowLimit;
            set
            {
                m_LowLimit = value;
                if (m_HighLimit < m_LowLimit) m_HighLimit = m_LowLimit;
                this.value = rawValue;
            }
        }

        public float highLimit
        {
            get => m_HighLimit;
            set
            {
                m_HighLimit = value;
                if (m_LowLimit > m_HighLimit) m_LowLimit = m_HighLimit;
                this.value = rawValue;
            }
        }

        Vector2 Clamp(Vector2 v)
        {
            float x = System.Math.Clamp(v.x, m_LowLimit, m_HighLimit);
            float y = System.Math.Clamp(v.y, m_LowLimit, m_HighLimit);
            if (y < x) y = x;
            return new Vector2(x, y);
        }

        public override Vector2 value
        {
            get => base.value;
            set => base.value = Clamp(value);
        }

        public override void SetValueWithoutNotify(Vector2 newValue) => base.SetValueWithoutNotify(Clamp(newValue));
    }
}
