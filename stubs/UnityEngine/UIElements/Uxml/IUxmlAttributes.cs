// Stand-in for UnityEngine.UIElements.IUxmlAttributes and CreationContext (Unity UI Toolkit): the attributes of a UXML element, and the context of a clone.
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public interface IUxmlAttributes
    {
        bool TryGetAttributeValue(string attributeName, out string value);
    }

    internal sealed class UxmlAttributeBag : IUxmlAttributes
    {
        readonly Dictionary<string, string> m_Values;

        public UxmlAttributeBag(Dictionary<string, string> values)
        {
            m_Values = values;
        }

        public bool TryGetAttributeValue(string attributeName, out string value) => m_Values.TryGetValue(attributeName, out value);
    }

    public struct CreationContext
    {
        public static readonly CreationContext Default = new CreationContext();

        internal CreationContext(VisualElement target, VisualTreeAsset visualTreeAsset)
        {
            this.target = target;
            this.visualTreeAsset = visualTreeAsset;
        }

        public VisualElement target { get; private set; }

        public VisualTreeAsset visualTreeAsset { get; private set; }
    }
}
