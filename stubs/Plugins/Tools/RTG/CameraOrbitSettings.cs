// Stand-in for RTG CameraOrbitSettings (in the form the app calls it): orbit on/off, mode, sensitivities, smoothing, inversion.
using System;

namespace RTG
{
    [Serializable]
    public class CameraOrbitSettings : Settings
    {
        public enum Mode { Standard, Smooth }

        public bool IsOrbitEnabled = true;
        public Mode OrbitMode = Mode.Standard;
        public float StandardOrbitSensitivity = 10f;
        public float SmoothOrbitSensitivity = 10f;
        /// <summary>How fast a smooth orbit eases out (per second).</summary>
        public float SmoothValue = 15f;
        public bool InvertX, InvertY;

        /// <summary>The sensitivity of the current mode.</summary>
        public float OrbitSensitivity => OrbitMode == Mode.Standard ? StandardOrbitSensitivity : SmoothOrbitSensitivity;
    }
}
