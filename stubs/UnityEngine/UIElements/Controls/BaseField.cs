// Stand-in for UnityEngine.UIElements.BaseField<T> (Unity UI Toolkit): a labelled field holding a value; `value` sends ChangeEvent<T> when attached to a panel and changed.
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public abstract class BaseField<TValueType> : BindableElement, INotifyValueChanged<TValueType>
    {
        public static readonly string ussClassName = "unity-base-field";
        public static readonly string labelUssClassName = ussClassName + "__label";
        public static readonly string inputUssClassName = ussClassName + "__input";
        public static readonly string noLabelVariantUssClassName = ussClassName + "--no-label";
        public static readonly string labelDraggerVariantUssClassName = labelUssClassName + "--with-dragger";
        public static readonly string mixedValueLabelUssClassName = labelUssClassName + "--mixed-value";
        public static readonly string alignedFieldUssClassName = ussClassName + "__aligned";

        TValueType m_Value;

        protected BaseField(string label, VisualElement visualInput)
        {
            AddToClassList(ussClassName);
            focusable = true;
            tabIndex = 0;
            delegatesFocus = true;

            labelElement = new Label { focusable = true, tabIndex = -1 };
            labelElement.AddToClassList(labelUssClassName);
            if (!string.IsNullOrEmpty(label)) this.label = label;
            else AddToClassList(noLabelVariantUssClassName);

            this.visualInput = visualInput ?? new VisualElement { pickingMode = PickingMode.Ignore };
            this.visualInput.AddToClassList(inputUssClassName);
            hierarchy.Add(this.visualInput);
        }

        internal VisualElement visualInput { get; }

        public Label labelElement { get; }

        public string label
        {
            get => labelElement.text;
            set
            {
                if (labelElement.text == value) return;
                labelElement.SetTextSilently(value);
                if (string.IsNullOrEmpty(value))
                {
                    AddToClassList(noLabelVariantUssClassName);
                    if (labelElement.hierarchy.parent == this) hierarchy.Remove(labelElement);
                }
                else
                {
                    RemoveFromClassList(noLabelVariantUssClassName);
                    if (labelElement.hierarchy.parent == null) hierarchy.Insert(0, labelElement);
                }
            }
        }

        protected TValueType rawValue
        {
            get => m_Value;
            set => m_Value = value;
        }

        public virtual TValueType value
        {
            get => m_Value;
            set
            {
                if (EqualityComparer<TValueType>.Default.Equals(m_Value, value)) return;
                if (panel != null)
                {
                    var previous = m_Value;
                    SetValueWithoutNotify(value);
                    using var evt = ChangeEvent<TValueType>.GetPooled(previous, m_Value);
                    evt.target = this;
                    SendEvent(evt);
                }
                else SetValueWithoutNotify(value);
            }
        }

        public virtual void SetValueWithoutNotify(TValueType newValue)
        {
            m_Value = newValue;
            UpdateValueDisplay();
        }

        // Lets a control refresh its inner elements after its value changed.
        internal virtual void UpdateValueDisplay() { }

        /// <summary>
        /// Only stored here; Unity also swaps the shown value for its mixed-value indicator when
        /// this is true.
        /// </summary>
        public bool showMixedValue { get; set; }
    }
}
