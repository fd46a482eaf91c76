// Stand-in for the Unity player's input backend: the player (or a test) feeds keys, mouse and axes; Input reads them.
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    public static class InputState
    {
        internal static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> Up = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_PendingDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_PendingUp = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
        internal static Vector3 MouseDelta;
        static Vector3 s_LastMouse;
        internal static string Typed = "";
        static string s_PendingTyped = "";

        public static Vector3 MousePosition { get; set; }
        public static Vector2 ScrollDelta { get; set; }

        public static void PressKey(KeyCode k)
        {
            if (!Held.Add(k)) return;
            s_PendingDown.Add(k);
            char c = CharOf(k);
            if (c != '\0') s_PendingTyped += c;
        }
        public static void ReleaseKey(KeyCode k) { if (Held.Remove(k)) s_PendingUp.Add(k); }
        public static void PressMouse(int button) => PressKey(KeyCode.Mouse0 + button);
        public static void ReleaseMouse(int button) => ReleaseKey(KeyCode.Mouse0 + button);
        /// <summary>Sets an axis value ("Mouse X", "Horizontal"...); it holds for the next Frame only.</summary>
        public static void SetAxis(string name, float value) => Axes[name] = value;

        static char CharOf(KeyCode k)
        {
            // Letters always come out in lower case here because Shift is never consulted, whereas
            // Unity's Input.inputString follows the keyboard's modifiers and gives upper case with
            // Shift held.
            if (k >= KeyCode.A && k <= KeyCode.Z) return (char)('a' + (k - KeyCode.A));
            if (k >= KeyCode.Alpha0 && k <= KeyCode.Alpha9) return (char)('0' + (k - KeyCode.Alpha0));
            return k switch { KeyCode.Space => ' ', KeyCode.Return or KeyCode.KeypadEnter => '\n', KeyCode.Backspace => '\b', _ => '\0' };
        }

        internal static void Reset()
        {
            Held.Clear(); Down.Clear(); Up.Clear(); s_PendingDown.Clear(); s_PendingUp.Clear(); Axes.Clear();
            MousePosition = Vector3.zero; s_LastMouse = Vector3.zero; MouseDelta = Vector3.zero; ScrollDelta = Vector2.zero;
            Typed = ""; s_PendingTyped = "";
        }

        internal static void BeginFrame()
        {
            Down.Clear(); Down.UnionWith(s_PendingDown); s_PendingDown.Clear();
            Up.Clear(); Up.UnionWith(s_PendingUp); s_PendingUp.Clear();
            Typed = s_PendingTyped; s_PendingTyped = "";
            MouseDelta = MousePosition - s_LastMouse;
            s_LastMouse = MousePosition;
        }

        internal static void EndFrame()
        {
            Down.Clear(); Up.Clear(); Typed = "";
            Axes.Clear();
            ScrollDelta = Vector2.zero;
        }
    }
}
