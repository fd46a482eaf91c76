// Stand-in for UnityEngine.Input (Unity engine, legacy input manager): reads what StandIn.InputState was fed.
using System;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Input
    {
        public static bool GetKey(KeyCode key) => InputState.Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => InputState.Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => InputState.Up.Contains(key);
        public static bool GetKey(string name) => GetKey(KeyOf(name));
        public static bool GetKeyDown(string name) => GetKeyDown(KeyOf(name));
        public static bool GetKeyUp(string name) => GetKeyUp(KeyOf(name));
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        public static Vector3 mousePosition => InputState.MousePosition;
        public static Vector2 mouseScrollDelta => InputState.ScrollDelta;
        /// <summary>
        /// Always true in this stub; Unity reports whether a mouse is attached.
        /// </summary>
        public static bool mousePresent => true;
        public static bool anyKey => InputState.Held.Count > 0;
        public static bool anyKeyDown => InputState.Down.Count > 0;
        public static string inputString => InputState.Typed;
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new System.ArgumentException("Index out of bounds.");
        public static bool touchSupported => false;

        /// <summary>
        /// Here GetAxisRaw equals GetAxis, and Horizontal and Vertical jump straight to -1, 0 or 1;
        /// Unity's GetAxis eases toward those values, while GetAxisRaw does not.
        /// </summary>
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);
        public static float GetAxis(string axisName)
        {
            if (InputState.Axes.TryGetValue(axisName, out var v)) return v;
            switch (axisName)
            {
                case "Mouse X": return InputState.MouseDelta.x * 0.1f;
                case "Mouse Y": return InputState.MouseDelta.y * 0.1f;
                case "Mouse ScrollWheel": return InputState.ScrollDelta.y * 0.1f;
                case "Horizontal": return Dir(KeyCode.D, KeyCode.RightArrow) - Dir(KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return Dir(KeyCode.W, KeyCode.UpArrow) - Dir(KeyCode.S, KeyCode.DownArrow);
                default: throw new ArgumentException($"Input Axis {axisName} is not setup.");
            }
        }
        static float Dir(KeyCode a, KeyCode b) => GetKey(a) || GetKey(b) ? 1f : 0f;

        static KeyCode KeyOf(string name)
        {
            var n = name.Trim().ToLowerInvariant();
            if (n.Length == 1 && char.IsLetter(n[0])) return KeyCode.A + (n[0] - 'a');
            if (n.Length == 1 && char.IsDigit(n[0])) return KeyCode.Alpha0 + (n[0] - '0');
            switch (n)
            {
                case "space": return KeyCode.Space;
                case "return": case "enter": return KeyCode.Return;
                case "escape": return KeyCode.Escape;
                case "tab": return KeyCode.Tab;
                case "backspace": return KeyCode.Backspace;
                case "delete": return KeyCode.Delete;
                case "left shift": return KeyCode.LeftShift;
                case "right shift": return KeyCode.RightShift;
                case "left ctrl": return KeyCode.LeftControl;
                case "right ctrl": return KeyCode.RightControl;
                case "left alt": return KeyCode.LeftAlt;
                case "right alt": return KeyCode.RightAlt;
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
            }
            if (n.StartsWith("mouse ") && int.TryParse(n.Substring(6), out int b)) return KeyCode.Mouse0 + b;
            var k = Enum.GetNames(typeof(KeyCode)).FirstOrDefault(x => x.ToLowerInvariant() == n.Replace(" ", ""));
            if (k != null) return (KeyCode)Enum.Parse(typeof(KeyCode), k);
            throw new ArgumentException($"Input Key named: {name} is unknown");
        }
    }
}
