// Stand-in for RTG CameraHotkeys (in the form the app calls it): the camera's orbit, pan and move shortcuts.
using System;
using UnityEngine;

namespace RTG
{
    [Serializable]
    public class CameraHotkeys : Settings
    {
        /// <summary>Left mouse button held.</summary>
        public Shortcut Orbit = new Shortcut(KeyCode.None, 0);
        /// <summary>Middle mouse button held.</summary>
        public Shortcut Pan = new Shortcut(KeyCode.None, 2);
        public Shortcut MoveForward = new Shortcut(KeyCode.W);
        public Shortcut MoveBack = new Shortcut(KeyCode.S);
        public Shortcut StrafeLeft = new Shortcut(KeyCode.A);
        public Shortcut StrafeRight = new Shortcut(KeyCode.D);
        public Shortcut MoveUp = new Shortcut(KeyCode.E);
        public Shortcut MoveDown = new Shortcut(KeyCode.Q);
    }
}
