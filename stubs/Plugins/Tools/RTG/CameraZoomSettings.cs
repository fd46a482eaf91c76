// Stand-in for RTG CameraZoomSettings (in the form the app calls it): zoom on/off, mode, sensitivity, smoothing, axis inversion.
using System;
using UnityEngine;

namespace RTG
{
    [Serializable]
    public class CameraZoomSettings : Settings
    {
        public enum Mode { Standard, Smooth }

        public bool IsZoomEnabled = true;
        public Mode ZoomMode = Mode.Standard;
        public float Sensitivity = 40f;
        /// <summary>How fast a smooth zoom eases out (per second).</summary>
        public float SmoothValue = 15f;
        public bool InvertZoomAxis;

        public float GetZoomSensitivity(Camera camera) => Sensitivity;
        public void SetZoomSensitivity(Camera camera, float sensitivity) => Sensitivity = sensitivity;
        public float GetZoomSmoothValue(Camera camera) => SmoothValue;
    }
}
