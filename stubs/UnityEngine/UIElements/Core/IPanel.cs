// Stand-in for UnityEngine.UIElements.IPanel and ContextType (Unity UI Toolkit): the surface a tree of elements is attached to.
using System;

namespace UnityEngine.UIElements
{
    public enum ContextType
    {
        Player = 0,
        Editor = 1,
    }

    public interface IPanel : IDisposable
    {
        VisualElement visualTree { get; }
        ContextType contextType { get; }
        FocusController focusController { get; }
        VisualElement Pick(Vector2 point);
        VisualElement PickAll(Vector2 point, System.Collections.Generic.List<VisualElement> picked);
    }
}
