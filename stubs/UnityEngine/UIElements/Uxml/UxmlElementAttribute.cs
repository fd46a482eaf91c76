// Stand-in for UnityEngine.UIElements.UxmlElementAttribute and UxmlAttributeAttribute (Unity UI Toolkit): mark an element type and its members as usable from UXML.
using System;

namespace UnityEngine.UIElements
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class UxmlElementAttribute : Attribute
    {
        public UxmlElementAttribute() { }

        public UxmlElementAttribute(string uxmlName)
        {
            name = uxmlName;
        }

        public readonly string name;
        public string[] libraryPath { get; set; }
        public string[] visibility { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = false)]
    public class UxmlAttributeAttribute : Attribute
    {
        public UxmlAttributeAttribute() { }

        public UxmlAttributeAttribute(string name)
        {
            this.name = name;
        }

        public UxmlAttributeAttribute(string name, params string[] obsoleteNames)
        {
            this.name = name;
            this.obsoleteNames = obsoleteNames;
        }

        public string name { get; set; }
        public string[] obsoleteNames { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = false)]
    public class UxmlObjectReferenceAttribute : Attribute
    {
        public UxmlObjectReferenceAttribute() { }

        public UxmlObjectReferenceAttribute(string uxmlName)
        {
            name = uxmlName;
        }

        public string name { get; set; }
    }
}
