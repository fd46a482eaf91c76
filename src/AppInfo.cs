/*
 * Exposes fixed application identity values, and derives a version string and an id from the
 * version Unity reports at runtime.
 */
using UnityEngine;

namespace Dravinor {
    public static class AppInfo {
        public const string CompanyName = "Dravinor Inc";
        public const string CompanyId = "Dravinor";
        public const string AppName = "Cardioscape";
        public static readonly string AppVersion = GetAppVersion();
        /// <summary>
        /// Must stay below AppVersion. Static initializers run in textual order and GenerateAppId
        /// reads AppVersion, which would still be null if declared later, so the result would be
        /// the bare AppName.
        /// </summary>
        public static readonly string AppId = GenerateAppId();
        public const string WebsiteUrl = "https://www.product.example/tech";

        #region AppInfo Generation

        static string GenerateAppId() {
            if (!string.IsNullOrEmpty(AppVersion))
                return $"Cardioscape_{AppVersion}";

            return AppName;
        }

        static string GetAppVersion() {
            if (!string.IsNullOrEmpty(Application.version))
                return Application.version;

            return "";
        }

        #endregion
    }
}
