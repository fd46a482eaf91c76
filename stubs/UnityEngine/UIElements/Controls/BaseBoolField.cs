// Stand-in for UnityEngine.UIElements.BaseBoolField (Unity UI Toolkit): a bool field with a checkmark and text; a click or submit flips the value.
namespace UnityEngine.UIElements
{
    public abstract class BaseBoolField : BaseField<bool>
    {
        readonly Label m_Label;
        readonly Clickable m_Clickable;

        protected BaseBoolField(string label) : base(label, null)
        {
            visualInput.pickingMode = PickingMode.Position;
            m_Label = new Label { pickingMode = PickingMode.Ignore };
            m_Clickable = new Clickable(_ => ToggleValue());
            AddManipulator(m_Clickable);
        }

        internal Label textLabel => m_Label;

        public string text
        {
            get => m_Label.text;
            set
            {
                m_Label.SetTextSilently(value);
                if (string.IsNullOrEmpty(value)) m_Label.RemoveFromHierarchy();
                else if (m_Label.hierarchy.parent == null) visualInput.hierarchy.Add(m_Label);
            }
        }

        /// <summary>
        /// Only stored here; the clickable toggles on any click, while Unity ignores label clicks
        /// when this is false.
        /// </summary>
        public bool toggleOnLabelClick { get; set; } = true;

        protected virtual void ToggleValue() => value = !value;

        internal override void UpdateValueDisplay() => EnableInClassList("unity-toggle--checked", value);
    }
}
