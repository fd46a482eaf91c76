// Stand-in for UnityEngine.UIElements.DropdownField (Unity UI Toolkit): a string field picked from choices; a pointer down opens Unity's dropdown menu (unity-base-dropdown...) under panel.visualTree.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public class DropdownField : BaseField<string>
    {
        public new static readonly string ussClassName = "unity-base-popup-field";
        public static readonly string textUssClassName = ussClassName + "__text";
        public static readonly string arrowUssClassName = ussClassName + "__arrow";
        public new static readonly string labelUssClassName = ussClassName + "__label";
        public new static readonly string inputUssClassName = ussClassName + "__input";
        public static readonly string popupFieldUssClassName = "unity-popup-field";

        readonly TextElement m_TextElement;
        List<string> m_Choices = new List<string>();
        Func<string, string> m_FormatSelected;

        public DropdownField() : this(null) { }

        public DropdownField(string label) : base(label, null)
        {
            AddToClassList(ussClassName);
            AddToClassList(popupFieldUssClassName);
            labelElement.AddToClassList(labelUssClassName);
            labelElement.AddToClassList(popupFieldUssClassName + "__label");
            visualInput.AddToClassList(inputUssClassName);
            visualInput.AddToClassList(popupFieldUssClassName + "__input");
            visualInput.pickingMode = PickingMode.Position;

            m_TextElement = new TextElement { pickingMode = PickingMode.Ignore };
            m_TextElement.AddToClassList(textUssClassName);
            visualInput.hierarchy.Add(m_TextElement);
            var arrow = new VisualElement { pickingMode = PickingMode.Ignore };
            arrow.AddToClassList(arrowUssClassName);
            // The size Unity's default theme gives the arrow, so an empty field takes a line and can be clicked.
            arrow.style.width = 14;
            arrow.style.height = 14;
            visualInput.hierarchy.Add(arrow);

            RegisterCallback<PointerDownEvent>(e =>
            {
                if (e.button == 0) ShowMenu();
            });
            RegisterCallback<NavigationSubmitEvent>(e =>
            {
                if (e.target == this) ShowMenu();
            });
            SetValueWithoutNotify(null);
        }

        public DropdownField(List<string> choices, string defaultValue, Func<string, string> formatSelectedValueCallback = null, Func<string, string> formatListItemCallback = null)
            : this(null, choices, defaultValue, formatSelectedValueCallback, formatListItemCallback) { }

        public DropdownField(string label, List<string> choices, string defaultValue, Func<string, string> formatSelectedValueCallback = null, Func<string, string> formatListItemCallback = null)
            : this(label)
        {
            this.choices = choices;
            this.formatSelectedValueCallback = formatSelectedValueCallback;
            this.formatListItemCallback = formatListItemCallback;
            SetValueWithoutNotify(defaultValue);
        }

        public DropdownField(List<string> choices, int defaultIndex, Func<string, string> formatSelectedValueCallback = null, Func<string, string> formatListItemCallback = null)
            : this(null, choices, defaultIndex, formatSelectedValueCallback, formatListItemCallback) { }

        public DropdownField(string label, List<string> choices, int defaultIndex, Func<string, string> formatSelectedValueCallback = null, Func<string, string> formatListItemCallback = null)
            : this(label)
        {
            this.choices = choices;
            this.formatSelectedValueCallback = formatSelectedValueCallback;
            this.formatListItemCallback = formatListItemCallback;
            if (choices != null && defaultIndex >= 0 && defaultIndex < choices.Count) SetValueWithoutNotify(choices[defaultIndex]);
        }

        internal TextElement textElement => m_TextElement;

        public string text => m_TextElement.text;

        public virtual List<string> choices
        {
            get => m_Choices;
            set => m_Choices = value ?? throw new ArgumentNullException(nameof(value));
        }

        public int index
        {
            get => m_Choices.IndexOf(value);
            set
            {
                if (value >= 0 && value < m_Choices.Count) this.value = m_Choices[value];
                else this.value = null;
            }
        }

        public Func<string, string> formatSelectedValueCallback
        {
            get => m_FormatSelected;
            set
            {
                m_FormatSelected = value;
                UpdateValueDisplay();
            }
        }

        public Func<string, string> formatListItemCallback { get; set; }

        internal override void UpdateValueDisplay()
        {
            var v = rawValue;
            m_TextElement.SetTextSilently(m_FormatSelected != null ? m_FormatSelected(v) : v ?? string.Empty);
        }

        // ---- the dropdown menu ----
        static VisualElement s_OpenMenu;

        internal static void CloseOpenMenu()
        {
            var menu = s_OpenMenu;
            s_OpenMenu = null;
            menu?.RemoveFromHierarchy();
        }

        internal static VisualElement openMenu => s_OpenMenu != null && s_OpenMenu.panel != null ? s_OpenMenu : null;

        void ShowMenu()
        {
            if (panel == null || !enabledInHierarchy) return;
            CloseOpenMenu();
            var root = new VisualElement { name = "unity-base-dropdown" };
            root.AddToClassList("unity-base-dropdown");
            root.style.position = Position.Absolute;
            root.style.left = 0;
            root.style.top = 0;
            root.style.right = 0;
            root.style.bottom = 0;
            // The containers get no position or width, so the list sits at the panel's top-left;
            // Unity places it under the field at the field's width.
            var outer = new VisualElement();
            outer.AddToClassList("unity-base-dropdown__container-outer");
            root.Add(outer);
            var inner = new VisualElement();
            inner.AddToClassList("unity-base-dropdown__container-inner");
            outer.Add(inner);
            var scroll = new ScrollView(ScrollViewMode.Vertical);
            scroll.AddToClassList("unity-base-dropdown__scroll-view");
            inner.Add(scroll);
            foreach (var choice in m_Choices.ToArray())
            {
                var item = new VisualElement { focusable = true };
                item.AddToClassList("unity-base-dropdown__item");
                var content = new VisualElement();
                content.AddToClassList("unity-base-dropdown__item-content");
                item.Add(content);
                var check = new VisualElement { pickingMode = PickingMode.Ignore };
                check.AddToClassList("unity-base-dropdown__checkmark");
                content.Add(check);
                var label = new Label(formatListItemCallback != null ? formatListItemCallback(choice) : choice) { pickingMode = PickingMode.Ignore };
                label.AddToClassList("unity-base-dropdown__label");
                content.Add(label);
                if (choice == value) item.AddToClassList("unity-base-dropdown__item--checked");
                var picked = choice;
                item.RegisterCallback<ClickEvent>(e =>
                {
                    e.StopPropagation();
                    CloseOpenMenu();
                    value = picked;
                });
                scroll.Add(item);
            }
            root.RegisterCallback<PointerDownEvent>(e =>
            {
                if (e.target == root) CloseOpenMenu();
            });
            // Only Escape is handled; Unity's menu also moves between items with arrow keys and
            // picks one with submit.
            root.RegisterCallback<KeyDownEvent>(e =>
            {
                if (e.keyCode == KeyCode.Escape) CloseOpenMenu();
            });
            panel.visualTree.Add(root);
            s_OpenMenu = root;
            // The field is laid out again under its open menu, so the parts of its input row get a
            // GeometryChangedEvent on the next update (the app takes its search input's size as the
            // sign that the list has opened).
            var parts = new List<VisualElement>();
            VisualElement.Collect(visualInput, parts);
            foreach (var part in parts) part.m_LastSentLayout = null;
            // Unity's menu focuses its scroll content, named "unity-content-container".
            scroll.contentContainer.focusable = true;
            scroll.contentContainer.Focus();
        }
    }
}
