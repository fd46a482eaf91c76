// Stand-in for the legacy UnityEngine.UIElements.UxmlTraits, IUxmlFactory and UxmlFactory<TCreated, TTraits> (Unity UI Toolkit): create an element and initialise it from UXML attributes.
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public abstract class BaseUxmlTraits
    {
        public bool canHaveAnyAttribute { get; protected set; }
        /// <summary>
        /// Yields nothing in this stub. In Unity, the base getter lists the traits'
        /// UxmlAttributeDescription fields by reflection.
        /// </summary>
        public virtual IEnumerable<UxmlAttributeDescription> uxmlAttributesDescription { get { yield break; } }
        public virtual IEnumerable<UxmlChildElementDescription> uxmlChildElementsDescription { get { yield break; } }
    }

    public abstract class UxmlTraits : BaseUxmlTraits
    {
        public virtual void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc) { }
    }

    public class UxmlChildElementDescription
    {
        public UxmlChildElementDescription(System.Type t)
        {
            elementName = t.Name;
            elementNamespace = t.Namespace;
        }

        public string elementName { get; protected set; }
        public string elementNamespace { get; protected set; }
    }

    public interface IBaseUxmlFactory
    {
        string uxmlName { get; }
        string uxmlNamespace { get; }
        string uxmlQualifiedName { get; }
    }

    public interface IUxmlFactory : IBaseUxmlFactory
    {
        VisualElement Create(IUxmlAttributes bag, CreationContext cc);
    }

    public class UxmlFactory<TCreatedType, TTraits> : IUxmlFactory
        where TCreatedType : VisualElement, new()
        where TTraits : UxmlTraits, new()
    {
        protected TTraits m_Traits = new TTraits();

        public string uxmlName => typeof(TCreatedType).Name;
        public string uxmlNamespace => typeof(TCreatedType).Namespace ?? string.Empty;
        public string uxmlQualifiedName => typeof(TCreatedType).FullName;

        public virtual VisualElement Create(IUxmlAttributes bag, CreationContext cc)
        {
            var ve = new TCreatedType();
            m_Traits.Init(ve, bag, cc);
            return ve;
        }
    }

    public class UxmlFactory<TCreatedType> : UxmlFactory<TCreatedType, VisualElement.UxmlTraits> where TCreatedType : VisualElement, new() { }
}
