// Stand-in for UnityEngine.UIElements.TemplateContainer (Unity UI Toolkit): the element holding a cloned UXML tree.
namespace UnityEngine.UIElements
{
    public class TemplateContainer : BindableElement
    {
        public static readonly string ussClassName = "unity-template-container";

        VisualElement m_ContentContainer;

        public TemplateContainer() : this(null) { }

        public TemplateContainer(string templateId)
        {
            this.templateId = templateId;
            m_ContentContainer = this;
        }

        internal TemplateContainer(string templateId, VisualTreeAsset templateSource) : this(templateId)
        {
            this.templateSource = templateSource;
        }

        public string templateId { get; private set; }

        public VisualTreeAsset templateSource { get; internal set; }

        public override VisualElement contentContainer => m_ContentContainer;

        internal void SetContentContainer(VisualElement content) => m_ContentContainer = content ?? this;
    }
}
