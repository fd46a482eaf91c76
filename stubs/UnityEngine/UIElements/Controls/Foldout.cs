// Stand-in for UnityEngine.UIElements.Foldout (Unity UI Toolkit): a toggle header that shows or hides a content container.
namespace UnityEngine.UIElements
{
    public class Foldout : BindableElement, INotifyValueChanged<bool>
    {
        public static readonly string ussClassName = "unity-foldout";
        public static readonly string toggleUssClassName = ussClassName + "__toggle";
        public static readonly string contentUssClassName = ussClassName + "__content";
        public static readonly string inputUssClassName = ussClassName + "__input";
        public static readonly string checkmarkUssClassName = ussClassName + "__checkmark";
        public static readonly string textUssClassName = ussClassName + "__text";

        readonly Toggle m_Toggle;
        readonly VisualElement m_Container;
        bool m_Value = true;

        public Foldout()
        {
            AddToClassList(ussClassName);
            delegatesFocus = true;
            m_Toggle = new Toggle { value = true };
            m_Toggle.AddToClassList(toggleUssClassName);
            m_Toggle.RegisterValueChangedCallback(evt =>
            {
                value = m_Toggle.value;
                evt.StopPropagation();
            });
            hierarchy.Add(m_Toggle);
            m_Container = new VisualElement { name = "unity-content" };
            m_Container.AddToClassList(contentUssClassName);
            hierarchy.Add(m_Container);
            SetValueWithoutNotify(true);
        }

        public Toggle toggle => m_Toggle;

        public override VisualElement contentContainer => m_Container;

        public string text
        {
            get => m_Toggle.text;
            set => m_Toggle.text = value;
        }

        /// <summary>
        /// toggleOnLabelClick is only stored in this stub and nothing reads it, so setting it to
        /// false does not stop clicks on the label from toggling the foldout, unlike Unity, where
        /// it does.
        /// </summary>
        public bool toggleOnLabelClick { get; set; } = true;

        public bool value
        {
            get => m_Value;
            set
            {
                if (m_Value == value) return;
                if (panel != null)
                {
                    var previous = m_Value;
                    SetValueWithoutNotify(value);
                    using var evt = ChangeEvent<bool>.GetPooled(previous, m_Value);
                    evt.target = this;
                    SendEvent(evt);
                }
                else SetValueWithoutNotify(value);
            }
        }

        public void SetValueWithoutNotify(bool newValue)
        {
            m_Value = newValue;
            m_Toggle.SetValueWithoutNotify(newValue);
            m_Container.style.display = newValue ? DisplayStyle.Flex : DisplayStyle.None;
            EnableInClassList(ussClassName + "--value-true", newValue);
        }
    }
}
