/*
 * Turns a byte count into a whole-number string using the largest unit of 1024 it reaches.
 */
namespace Dravinor
{
    public static class Formatter
    {
        private const double KB = 1024;
        private const double MB = KB * 1024;
        private const double GB = MB * 1024;

        public static string FormatFileSize(double sizeInBytes)
        {
            // Units are checked from largest to smallest, so the first threshold met wins: 3145728
            // gives "3 MB", 2048 gives "2 KB" and 1023 gives "1023 bytes".
            if (sizeInBytes >= GB) {
                return string.Format("{0:F0} GB", sizeInBytes / GB);
            }
            else if (sizeInBytes >= MB) {
                return string.Format("{0:F0} MB", sizeInBytes / MB);
            }
            else if (sizeInBytes >= KB) {
                return string.Format("{0:F0} KB", sizeInBytes / KB);
            }
            else {
                return string.Format("{0:F0} bytes", sizeInBytes);
            }
        }
    }
}
