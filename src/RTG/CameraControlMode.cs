using UnityEngine;

namespace RTG
{
    /// <summary>
    /// Scene-wide choice of how the pane cameras orbit, held by the scene object named
    /// "CameraControlMode" that each CameraMovement finds at start.
    /// </summary>
    public class CameraControlMode : MonoBehaviour
    {
        /// <summary>
        /// RelativeAxis yaws about world up and keeps the horizon level; SpaceSim yaws about the
        /// camera's own up, so the camera can roll freely.
        /// </summary>
        public enum ControlMode
        {
            RelativeAxis = 0,
            SpaceSim
        }

        [SerializeField]
        private ControlMode _currentMode = ControlMode.RelativeAxis;

        public ControlMode CurrentMode
        {
            get { return _currentMode; }
            set { _currentMode = value; }
        }
    }
}
