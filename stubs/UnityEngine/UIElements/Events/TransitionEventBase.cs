// Stand-in for UnityEngine.UIElements.TransitionEventBase<T> and StylePropertyNameCollection (Unity UI Toolkit): style transition events.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public abstract class TransitionEventBase<T> : EventBase<T> where T : TransitionEventBase<T>, new()
    {
        protected TransitionEventBase()
        {
            bubbles = true;
            tricklesDown = true;
            stylePropertyNames = new StylePropertyNameCollection(new List<StylePropertyName>());
        }

        public StylePropertyNameCollection stylePropertyNames { get; private set; }

        public double elapsedTime { get; protected set; }

        public bool AffectsProperty(StylePropertyName stylePropertyName) => stylePropertyNames.Contains(stylePropertyName);

        /// <summary>
        /// This stub allocates a new event on every call instead of taking one from Unity's pool,
        /// and the event carries exactly the one given property name.
        /// </summary>
        public static T GetPooled(StylePropertyName stylePropertyName, double elapsedTime)
        {
            var e = new T();
            e.stylePropertyNames = new StylePropertyNameCollection(new List<StylePropertyName> { stylePropertyName });
            e.elapsedTime = elapsedTime;
            return e;
        }
    }

    public struct StylePropertyNameCollection : IEnumerable<StylePropertyName>
    {
        internal readonly List<StylePropertyName> propertiesList;

        internal StylePropertyNameCollection(List<StylePropertyName> list)
        {
            propertiesList = list;
        }

        public bool Contains(StylePropertyName stylePropertyName) => propertiesList != null && propertiesList.Contains(stylePropertyName);

        public IEnumerator<StylePropertyName> GetEnumerator() => (propertiesList ?? new List<StylePropertyName>()).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
