/*
 * Gathers descriptive facts about the running machine into read-only strings that are computed
 * once, when the class is first used, and then stay fixed for the rest of the run.
 */
using System;
using System.Net.NetworkInformation;
using UnityEngine;
using UnityEngine.XR;
using UnityObject = UnityEngine.Object;

namespace Dravinor
{
    public static class SystemInfo
    {
        /// <summary>
        /// Returns, in upper case, the address of the first interface that is up and reports a
        /// non-empty one; when there is none, it falls back to a fixed string of twelve zeros.
        /// </summary>
        private static string GetMacAddress()
        {
            foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.OperationalStatus ==
                    OperationalStatus.Up)
                {
                    var macAddress = networkInterface.GetPhysicalAddress()
                        .ToString().ToUpper();
                    if (!string.IsNullOrEmpty(macAddress)) return macAddress;
                }
            }

            return "000000000000";
        }

        private static string GetDeviceType()
        {
            // Reports XR whenever XR is enabled, and otherwise Unity's device type name.
            return XRSettings.enabled
                ? "XR"
                : UnityEngine.SystemInfo.deviceType.ToString();
        }

        public static readonly string MacAddress = GetMacAddress();

        /// <summary>
        /// Distinguishes running inside the Unity editor from a built player.
        /// </summary>
        public static readonly string ExecutionMode =
            Application.isEditor
            ? "Editor"
            : "Player";

        public static readonly string OperatingSystem =
            UnityEngine.SystemInfo.operatingSystem;

        public static readonly string RuntimePlatform =
            Application.platform.ToString();

        public static readonly string DeviceType =
            GetDeviceType();

        public static readonly string DeviceModel =
            UnityEngine.SystemInfo.deviceModel;

        public static readonly string DeviceUniqueIdentifier =
            UnityEngine.SystemInfo.deviceUniqueIdentifier;
    }
}
