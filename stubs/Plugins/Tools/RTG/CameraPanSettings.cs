// Stand-in for RTG CameraPanSettings (in the form the app calls it): pan on/off, mode, sensitivity, smoothing, inversion.
using System;
using UnityEngine;

namespace RTG
{
    [Serializable]
    public class CameraPanSettings : Settings
    {
        public enum Mode { Standard, Smooth }

        public bool IsPanningEnabled = true;
        public Mode PanMode = Mode.Standard;
        public float Sensitivity = 10f;
        /// <summary>How fast a smooth pan eases out (per second).</summary>
        public float SmoothValue = 15f;
        public bool InvertX, InvertY;

        public float GetPanSensitivity(Camera camera) => Sensitivity;
        public void SetPanSensitivity(Camera camera, float sensitivity) => Sensitivity = sensitivity;
    }
}
