// Stand-in for UnityEngine.UIElements.VisualElement.UxmlFactory and VisualElement.UxmlTraits (Unity UI Toolkit, legacy UXML): the attributes every element takes.
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public partial class VisualElement
    {
        public class UxmlFactory : UxmlFactory<VisualElement, UxmlTraits> { }

        public class UxmlTraits : UnityEngine.UIElements.UxmlTraits
        {
            protected UxmlStringAttributeDescription m_Name = new UxmlStringAttributeDescription { name = "name" };
            protected UxmlStringAttributeDescription m_Tooltip = new UxmlStringAttributeDescription { name = "tooltip" };
            protected UxmlIntAttributeDescription m_TabIndex = new UxmlIntAttributeDescription { name = "tabindex", defaultValue = 0 };

            public UxmlTraits()
            {
                canHaveAnyAttribute = true;
            }

            public override IEnumerable<UxmlChildElementDescription> uxmlChildElementsDescription
            {
                get { yield return new UxmlChildElementDescription(typeof(VisualElement)); }
            }

            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                // Unlike Unity's Init, this never reads the m_ descriptions above. Values come
                // straight from the bag.
                UxmlLoader.ApplyCommonAttributes(ve, bag);
            }
        }
    }
}
