// Stand-in for RTG Shortcut (RTG's hotkey type: a key and/or mouse button, optionally with modifiers, active while held).
using System;
using UnityEngine;

namespace RTG
{
    [Serializable]
    public class Shortcut
    {
        public bool IsEnabled = true;
        public KeyCode Key = KeyCode.None;
        /// <summary>0 left, 1 right, 2 middle; -1 for none.</summary>
        public int MouseButton = -1;
        public bool Ctrl, Shift, Alt;

        public Shortcut() { }
        public Shortcut(KeyCode key, int mouseButton = -1) { Key = key; MouseButton = mouseButton; }

        public bool IsActive()
        {
            if (!IsEnabled || (Key == KeyCode.None && MouseButton < 0)) return false;
            if (Key != KeyCode.None && !Input.GetKey(Key)) return false;
            if (MouseButton >= 0 && !Input.GetMouseButton(MouseButton)) return false;
            return (!Ctrl || Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                && (!Shift || Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                && (!Alt || Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt));
        }
    }
}
