// Stand-in for UnityEngine.UIElements.RuntimePanelUtils (Unity UI Toolkit): screen-to-panel conversion; the stand-in's panels are unscaled, so positions map one to one.
namespace UnityEngine.UIElements
{
    public static class RuntimePanelUtils
    {
        public static Vector2 ScreenToPanel(IPanel panel, Vector2 screenPosition) => screenPosition;

        public static Vector2 CameraTransformWorldToPanel(IPanel panel, Vector3 worldPosition, Camera camera)
        {
            var s = camera != null ? camera.WorldToScreenPoint(worldPosition) : worldPosition;
            return new Vector2(s.x, Screen.height - s.y);
        }
    }
}
