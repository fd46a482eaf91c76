// Stand-in for RTG RTInput: RTG's input queries, read from UnityEngine.Input.
using UnityEngine;

namespace RTG
{
    public static class RTInput
    {
        public static Vector3 MousePosition => Input.mousePosition;

        public static float MouseAxisX() => Input.GetAxis("Mouse X");
        public static float MouseAxisY() => Input.GetAxis("Mouse Y");
        public static float MouseScroll() => Input.GetAxis("Mouse ScrollWheel");

        public static Vector2 TouchPosition(int touchIndex) => touchIndex < Input.touchCount ? Input.GetTouch(touchIndex).position : Vector2.zero;
        public static Vector2 TouchDelta(int touchIndex) => touchIndex < Input.touchCount ? Input.GetTouch(touchIndex).deltaPosition : Vector2.zero;

        public static bool WasLeftMouseButtonPressedThisFrame() => Input.GetMouseButtonDown(0);
        public static bool IsKeyPressed(KeyCode key) => Input.GetKey(key);
        public static bool WasKeyPressedThisFrame(KeyCode key) => Input.GetKeyDown(key);
    }
}
