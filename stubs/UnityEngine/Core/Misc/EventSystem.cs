// Stand-in for UnityEngine.EventSystems.EventSystem (Unity UGUI package): no UGUI pointer input; the pointer is never over UGUI.
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
        public bool IsPointerOverGameObject() => false;
    }
}
