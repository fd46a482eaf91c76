// Stand-in for UnityEngine.UIElements.Tab (Unity UI Toolkit): a tab's content plus a header whose parts are named (and classed) with the tabHeader... USS class names; in a TabView the header moves to the view's header container.
using System;

namespace UnityEngine.UIElements
{
    public class Tab : VisualElement
    {
        public static readonly string ussClassName = "unity-tab";
        public static readonly string tabHeaderUssClassName = ussClassName + "__header";
        public static readonly string tabHeaderImageUssClassName = tabHeaderUssClassName + "-image";
        public static readonly string tabHeaderEmptyImageUssClassName = tabHeaderImageUssClassName + "--empty";
        public static readonly string tabHeaderStandaloneImageUssClassName = tabHeaderImageUssClassName + "--standalone";
        public static readonly string tabHeaderLabelUssClassName = tabHeaderUssClassName + "-label";
        public static readonly string tabHeaderEmptyLabeUssClassName = tabHeaderLabelUssClassName + "--empty";
        public static readonly string tabHeaderUnderlineUssClassName = tabHeaderUssClassName + "-underline";
        public static readonly string contentUssClassName = ussClassName + "__content-container";
        /// <summary>
        /// No code in this stub applies the dragging or reorderable class names, because it has no
        /// header dragging. In Unity, a reorderable TabView lets tab headers be dragged into a new
        /// order.
        /// </summary>
        public static readonly string draggingUssClassName = ussClassName + "--dragging";
        public static readonly string reorderableUssClassName = ussClassName + "__reorderable";
        public static readonly string reorderableItemHandleUssClassName = reorderableUssClassName + "-handle";
        public static readonly string reorderableItemHandleBarUssClassName = reorderableItemHandleUssClassName + "-bar";
        public static readonly string closeableUssClassName = tabHeaderUssClassName + "__closeable";
        public static readonly string closeButtonUssClassName = ussClassName + "__close-button";
        internal static readonly string activeHeaderUssClassName = tabHeaderUssClassName + "--active";

        readonly VisualElement m_TabHeader;
        readonly Image m_HeaderImage;
        readonly Label m_HeaderLabel;
        readonly VisualElement m_CloseButton;
        readonly VisualElement m_Content;
        string m_Label;
        Background m_Icon;
        bool m_Closeable;

        public event Action<Tab> selected;
        public event Func<bool> closing;
        public event Action<Tab> closed;

        public Tab() : this(null, default) { }

        public Tab(string label) : this(label, default) { }

        public Tab(Background iconImage) : this(null, iconImage) { }

        public Tab(string label, Background iconImage)
        {
            AddToClassList(ussClassName);

            m_TabHeader = new VisualElement { name = tabHeaderUssClassName, focusable = true };
            m_TabHeader.AddToClassList(tabHeaderUssClassName);
            m_HeaderImage = new Image { name = tabHeaderImageUssClassName };
            m_HeaderImage.AddToClassList(tabHeaderImageUssClassName);
            m_TabHeader.Add(m_HeaderImage);
            m_HeaderLabel = new Label { name = tabHeaderLabelUssClassName };
            m_HeaderLabel.AddToClassList(tabHeaderLabelUssClassName);
            m_TabHeader.Add(m_HeaderLabel);
            m_CloseButton = new VisualElement { name = closeButtonUssClassName };
            m_CloseButton.AddToClassList(closeButtonUssClassName);
            m_CloseButton.RegisterCallback<PointerDownEvent>(e =>
            {
                e.StopPropagation();
                Close();
            });
            var underline = new VisualElement { name = tabHeaderUnderlineUssClassName, pickingMode = PickingMode.Ignore };
            underline.AddToClassList(tabHeaderUnderlineUssClassName);
            m_TabHeader.Add(underline);
            m_TabHeader.RegisterCallback<PointerDownEvent>(e =>
            {
                if (e.button == 0) tabView?.Activate(this);
            });
            m_TabHeader.RegisterCallback<NavigationSubmitEvent>(_ => tabView?.Activate(this));
            hierarchy.Add(m_TabHeader);

            m_Content = new VisualElement { name = contentUssClassName };
            m_Content.AddToClassList(contentUssClassName);
            hierarchy.Add(m_Content);

            this.label = label;
            this.iconImage = iconImage;
        }

        public override VisualElement contentContainer => m_Content;

        public VisualElement tabHeader => m_TabHeader;

        internal TabView tabView { get; set; }

        public string label
        {
            get => m_Label;
            set
            {
                m_Label = value;
                m_HeaderLabel.SetTextSilently(value ?? string.Empty);
                UpdateHeaderClasses();
            }
        }

        public Background iconImage
        {
            get => m_Icon;
            set
            {
                m_Icon = value;
                m_HeaderImage.image = value.texture;
                m_HeaderImage.sprite = value.sprite;
                UpdateHeaderClasses();
            }
        }

        void UpdateHeaderClasses()
        {
            bool noLabel = string.IsNullOrEmpty(m_Label), noIcon = m_Icon.IsEmpty();
            m_HeaderLabel.EnableInClassList(tabHeaderEmptyLabeUssClassName, noLabel);
            m_HeaderImage.EnableInClassList(tabHeaderEmptyImageUssClassName, noIcon);
            m_HeaderImage.EnableInClassList(tabHeaderStandaloneImageUssClassName, noLabel && !noIcon);
        }

        public bool closeable
        {
            get => m_Closeable;
            set
            {
                if (m_Closeable == value) return;
                m_Closeable = value;
                m_TabHeader.EnableInClassList(closeableUssClassName, value);
                if (value) m_TabHeader.Add(m_CloseButton);
                else m_CloseButton.RemoveFromHierarchy();
            }
        }

        internal void SetActive(bool active)
        {
            m_TabHeader.EnableInClassList(activeHeaderUssClassName, active);
            EnableInClassList(ussClassName + "--active", active);
            m_Content.style.display = active ? DisplayStyle.Flex : DisplayStyle.None;
            if (active) selected?.Invoke(this);
        }

        void Close()
        {
            if (closing != null)
                foreach (Func<bool> f in closing.GetInvocationList())
                    if (!f()) return;
            RemoveFromHierarchy();
            closed?.Invoke(this);
        }
    }
}
