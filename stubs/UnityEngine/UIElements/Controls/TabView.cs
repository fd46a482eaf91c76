// Stand-in for UnityEngine.UIElements.TabView (Unity UI Toolkit): tabs added to its content container have their headers moved into the header container; one tab is shown at a time.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public class TabView : VisualElement
    {
        public static readonly string ussClassName = "unity-tab-view";
        public static readonly string headerContainerClassName = ussClassName + "__header-container";
        public static readonly string contentContainerUssClassName = ussClassName + "__content-container";

        readonly VisualElement m_HeaderContainer;
        readonly VisualElement m_ContentContainer;
        Tab m_ActiveTab;

        public TabView()
        {
            AddToClassList(ussClassName);
            m_HeaderContainer = new VisualElement { name = headerContainerClassName };
            m_HeaderContainer.AddToClassList(headerContainerClassName);
            hierarchy.Add(m_HeaderContainer);
            m_ContentContainer = new VisualElement { name = contentContainerUssClassName };
            m_ContentContainer.AddToClassList(contentContainerUssClassName);
            hierarchy.Add(m_ContentContainer);
            m_ContentContainer.childAdded = OnTabAdded;
            m_ContentContainer.childRemoved = OnTabRemoved;
        }

        public override VisualElement contentContainer => m_ContentContainer;

        internal IEnumerable<Tab> tabs => m_ContentContainer.childrenInternal.OfType<Tab>();

        public Tab activeTab
        {
            get => m_ActiveTab;
            set
            {
                if (value == null || value.tabView != this) return;
                Activate(value);
            }
        }

        public int selectedTabIndex
        {
            get => m_ActiveTab == null ? -1 : tabs.ToList().IndexOf(m_ActiveTab);
            set
            {
                var list = tabs.ToList();
                if (value >= 0 && value < list.Count) Activate(list[value]);
            }
        }

        /// <summary>
        /// Switching tabs raises no activeTabChanged event in this stub, unlike Unity's TabView,
        /// which reports the previously and newly active tab through that event.
        /// </summary>
        internal void Activate(Tab tab)
        {
            if (tab == null || tab == m_ActiveTab) return;
            m_ActiveTab = tab;
            foreach (var t in tabs)
                if (t != tab) t.SetActive(false);
            tab.SetActive(true);
        }

        void OnTabAdded(VisualElement child)
        {
            if (child is not Tab tab) return;
            tab.tabView = this;
            int index = tabs.ToList().IndexOf(tab);
            m_HeaderContainer.hierarchy.Insert(Math.Min(index, m_HeaderContainer.hierarchy.childCount), tab.tabHeader);
            if (m_ActiveTab == null) Activate(tab);
            else tab.SetActive(false);
        }

        void OnTabRemoved(VisualElement child)
        {
            if (child is not Tab tab) return;
            tab.tabView = null;
            if (tab.tabHeader.hierarchy.parent == m_HeaderContainer) tab.tabHeader.RemoveFromHierarchy();
            tab.hierarchy.Insert(0, tab.tabHeader);
            if (m_ActiveTab == tab)
            {
                m_ActiveTab = null;
                var first = tabs.FirstOrDefault();
                if (first != null) Activate(first);
            }
        }
    }
}
