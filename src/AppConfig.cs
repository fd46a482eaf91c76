/*
 * Reads a .env file from the app root folder and copies each KEY=VALUE line into this process's
 * environment variables. Code that reads those variables must run after Load. A missing file is
 * ignored and nothing is logged.
 */
using System;
using System.Linq;
using Dravinor.IO;

namespace Dravinor {
  public static class AppConfig {
    public const int DEFAULT_API_REQUEST_TIMEOUT_SECONDS = 180; // max duration for API request excluding file traffics
    public const int DEFAULT_FILE_REQUEST_TIMEOUT_SECONDS = -1; // max duration for files traffics (-1 = no timeout)
    public const int DEFAULT_MAX_WEB_REQUEST_TRIALS = 3; // max number of repeated requests to try (default 3)
    public static bool CachingAllowed { get; private set; } = true;

    public static void Load() {
      string envFilePath = Path.Combine(AppResource.AppRootDir, ".env");
      LoadEnvironmentVariables(envFilePath);
    }

    private static void LoadEnvironmentVariables(string envFilePath) {
      if (!File.Exists(envFilePath)) return;

      foreach (var line in File.ReadAllLines(envFilePath)) {
        if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#")) continue; // Skip empty lines & comments

        // Splitting into at most two parts keeps any later '=' in the value, so "URL=a=b" gives
        // key URL and value "a=b". A line with no '=' yields one part and is skipped.
        var parts = line.Split('=', 2);
        if (parts.Length == 2) {
          string key = parts[0].Trim();
          string value = parts[1].Trim();

          // Remove surrounding quotes if present
          foreach (char q in new[] { '"', '\'' }) {
            if (value.StartsWith(q) && value.EndsWith(q)) {
              value = value.Substring(1, value.Length - 2);
              break;
            }
          }

          Environment.SetEnvironmentVariable(key, value);
        }
      }

      Logger.LogDebug("Environment variables loaded from " + envFilePath);
    }

  }
}
