// Stand-in for RTG CameraMoveSettings (in the form the app calls it): keyboard move speed and acceleration.
using System;

namespace RTG
{
    [Serializable]
    public class CameraMoveSettings : Settings
    {
        public float MoveSpeed = 2f;
        public float AccelerationRate = 15f;
    }
}
