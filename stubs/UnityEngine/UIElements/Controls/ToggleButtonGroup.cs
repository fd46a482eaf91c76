// Stand-in for UnityEngine.UIElements.ToggleButtonGroup (Unity UI Toolkit): Buttons added to it toggle their bit of a ToggleButtonGroupState when clicked (single or multiple selection).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public class ToggleButtonGroup : BaseField<ToggleButtonGroupState>
    {
        public new static readonly string ussClassName = "unity-toggle-button-group";
        public static readonly string containerUssClassName = ussClassName + "__container";
        public static readonly string buttonGroupClassName = "unity-button-group";
        public static readonly string buttonClassName = buttonGroupClassName + "__button";
        public static readonly string buttonLeftClassName = buttonClassName + "--left";
        public static readonly string buttonMidClassName = buttonClassName + "--mid";
        public static readonly string buttonRightClassName = buttonClassName + "--right";
        public static readonly string buttonStandaloneClassName = buttonClassName + "--standalone";
        public static readonly string emptyStateLabelClassName = ussClassName + "__empty-label";
        internal static readonly string checkedButtonClassName = buttonClassName + "--checked";

        readonly VisualElement m_ButtonGroupContainer;
        readonly List<Button> m_Buttons = new List<Button>();

        public ToggleButtonGroup() : this(null) { }

        public ToggleButtonGroup(string label) : this(label, new ToggleButtonGroupState(0, 64)) { }

        public ToggleButtonGroup(ToggleButtonGroupState toggleButtonGroupState) : this(null, toggleButtonGroupState) { }

        public ToggleButtonGroup(string label, ToggleButtonGroupState toggleButtonGroupState) : base(label, null)
        {
            AddToClassList(ussClassName);
            visualInput.pickingMode = PickingMode.Position;
            m_ButtonGroupContainer = new VisualElement { name = containerUssClassName };
            m_ButtonGroupContainer.AddToClassList(buttonGroupClassName);
            m_ButtonGroupContainer.AddToClassList(containerUssClassName);
            visualInput.hierarchy.Add(m_ButtonGroupContainer);
            m_ButtonGroupContainer.childAdded = OnButtonAdded;
            m_ButtonGroupContainer.childRemoved = OnButtonRemoved;
            SetValueWithoutNotify(toggleButtonGroupState);
        }

        public override VisualElement contentContainer => m_ButtonGroupContainer;

        public bool isMultipleSelection { get; set; }

        public bool allowEmptySelection { get; set; }

        internal IReadOnlyList<Button> buttons => m_Buttons;

        void OnButtonAdded(VisualElement child)
        {
            if (child is not Button button) return;
            m_Buttons.Clear();
            m_Buttons.AddRange(m_ButtonGroupContainer.childrenInternal.OfType<Button>());
            button.AddToClassList(buttonClassName);
            button.clicked += () => OnButtonClicked(button);
            UpdateButtonStates();
        }

        void OnButtonRemoved(VisualElement child)
        {
            if (child is not Button) return;
            m_Buttons.Clear();
            m_Buttons.AddRange(m_ButtonGroupContainer.childrenInternal.OfType<Button>());
            UpdateButtonStates();
        }

        // A click sets the button's bit (single selection: only that bit; clicking the active one clears it only if empty selection is allowed).
        void OnButtonClicked(Button button)
        {
            int index = m_Buttons.IndexOf(button);
            if (index < 0) return;
            var state = value;
            int len = System.Math.Max(state.length, m_Buttons.Count);
            var next = new ToggleButtonGroupState(0, len);
            for (int i = 0; i < state.length; i++) next[i] = state[i];
            bool wasOn = next[index];
            if (isMultipleSelection)
            {
                next[index] = !wasOn;
                if (!allowEmptySelection && wasOn && next.GetActiveOptions(stackalloc int[64]).Length == 0) return;
            }
            else
            {
                if (wasOn)
                {
                    if (!allowEmptySelection) return;
                    next.ResetAllOptions();
                }
                else
                {
                    next.ResetAllOptions();
                    next[index] = true;
                }
            }
            value = next;
        }

        public override void SetValueWithoutNotify(ToggleButtonGroupState newValue)
        {
            base.SetValueWithoutNotify(newValue);
            UpdateButtonStates();
        }

        void UpdateButtonStates()
        {
            if (m_Buttons == null) return;
            var state = rawValue;
            for (int i = 0; i < m_Buttons.Count; i++)
            {
                var b = m_Buttons[i];
                b.EnableInClassList(checkedButtonClassName, i < state.length && state[i]);
                b.EnableInClassList(buttonLeftClassName, m_Buttons.Count > 1 && i == 0);
                b.EnableInClassList(buttonRightClassName, m_Buttons.Count > 1 && i == m_Buttons.Count - 1);
                b.EnableInClassList(buttonMidClassName, m_Buttons.Count > 2 && i > 0 && i < m_Buttons.Count - 1);
                b.EnableInClassList(buttonStandaloneClassName, m_Buttons.Count == 1);
            }
        }
    }
}
