// Stand-in for UnityEngine.XR.XRSettings (Unity engine): no XR device.
namespace UnityEngine.XR
{
    public static class XRSettings
    {
        public static bool enabled { get; set; }
    }
}
