// Stand-in for UnityEngine.UIElements.BindableElement and IBindable (Unity UI Toolkit): an element with a binding path (bindings are not run).
namespace UnityEngine.UIElements
{
    public interface IBindable
    {
        string bindingPath { get; set; }
    }

    public class BindableElement : VisualElement, IBindable
    {
        public string bindingPath { get; set; }
    }
}
