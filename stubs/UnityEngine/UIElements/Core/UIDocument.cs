// Stand-in for UnityEngine.UIElements.UIDocument (Unity UI Toolkit): its rootVisualElement is a TemplateContainer named "<GameObject name>-container" holding a clone of visualTreeAsset, attached to its scene's panel while enabled.
namespace UnityEngine.UIElements
{
    public sealed class UIDocument : MonoBehaviour
    {
        internal const string RootNameSuffix = "-container";
        public static readonly string rootUssClassName = "unity-ui-document__root";

        static UIDocument()
        {
            UIElementsModule.EnsureInitialized();
        }

        [SerializeField] PanelSettings m_PanelSettings;
        [SerializeField] VisualTreeAsset sourceAsset;
        [SerializeField] float m_SortingOrder;

        TemplateContainer m_Root;
        VisualTreeAsset m_BuiltFrom;
        Panel m_Panel;

        public PanelSettings panelSettings
        {
            get => m_PanelSettings;
            set => m_PanelSettings = value;
        }

        public VisualTreeAsset visualTreeAsset
        {
            get => sourceAsset;
            set
            {
                sourceAsset = value;
                if (m_Root != null && m_BuiltFrom != value) Rebuild();
            }
        }

        public float sortingOrder
        {
            get => m_SortingOrder;
            set => m_SortingOrder = value;
        }

        /// <summary>
        /// This is always null here. In Unity, a document under another document's GameObject
        /// reports that document as its parent.
        /// </summary>
        public UIDocument parentUI => null;

        public VisualElement rootVisualElement
        {
            get
            {
                if (m_Root == null) Build();
                return m_Root;
            }
        }

        public IPanel runtimePanel => m_Panel;

        internal VisualElement rootIfBuilt => m_Root;

        internal bool isLive => m_Panel != null && m_Root != null && m_Root.panel != null;

        void Build()
        {
            m_Root = new TemplateContainer(sourceAsset != null ? sourceAsset.name : null, sourceAsset)
            {
                name = gameObject.name + RootNameSuffix,
                pickingMode = PickingMode.Ignore,
            };
            m_Root.AddToClassList(rootUssClassName);
            m_Root.style.position = Position.Absolute;
            m_Root.style.left = 0;
            m_Root.style.top = 0;
            m_Root.style.right = 0;
            m_Root.style.bottom = 0;
            Clone();
        }

        void Clone()
        {
            m_BuiltFrom = sourceAsset;
            m_Root.templateSource = sourceAsset;
            if (sourceAsset != null) sourceAsset.CloneTree(m_Root);
        }

        void Rebuild()
        {
            m_Root.Clear();
            Clone();
        }

        void OnEnable()
        {
            if (m_Root == null) Build();
            else if (m_BuiltFrom != sourceAsset) Rebuild();
            Attach();
        }

        void OnDisable() => Detach();

        void OnDestroy()
        {
            Detach();
        }

        void Attach()
        {
            // panelSettings is never consulted, so a document with none still joins its scene's
            // panel. Unity shows no panel for a document without PanelSettings.
            if (m_Panel != null) return;
            var scene = gameObject.scene;
            int handle = scene.IsValid() ? scene.GetHashCode() : SceneManagement.SceneManager.GetActiveScene().GetHashCode();
            m_Panel = Panel.ForScene(handle);
            m_Panel.AddDocument(this, m_Root);
        }

        void Detach()
        {
            if (m_Panel == null) return;
            var p = m_Panel;
            m_Panel = null;
            p.RemoveDocument(this, m_Root);
        }

        void Update()
        {
            var p = m_Panel;
            if (p == null) return;
            int frame = Time.frameCount;
            if (p.lastTickFrame == frame) return;
            p.lastTickFrame = frame;
            p.Tick();
        }
    }
}
