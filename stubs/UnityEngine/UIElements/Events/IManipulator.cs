// Stand-in for UnityEngine.UIElements.IManipulator (Unity UI Toolkit): an object that handles events on a target element.
namespace UnityEngine.UIElements
{
    public interface IManipulator
    {
        VisualElement target { get; set; }
    }
}
