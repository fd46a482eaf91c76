// Stand-in for RTG RTInputDevice and InputDeviceType: which kind of input device drives the app (touch when the platform has touch).
using UnityEngine;

namespace RTG
{
    public enum InputDeviceType { DesktopKeyboardAndMouse, Touch }

    public class RTInputDevice
    {
        public static RTInputDevice Get { get; } = new RTInputDevice();

        public InputDeviceType DeviceType => Input.touchSupported ? InputDeviceType.Touch : InputDeviceType.DesktopKeyboardAndMouse;
    }
}
