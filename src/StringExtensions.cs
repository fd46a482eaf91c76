using System.Text.RegularExpressions;

namespace Dravinor
{
    public static class StringExtensions
    {
        /// <summary>
        /// True for one "@" between a local part and a dotted domain, with no spaces, such as
        /// "a.b@host.org".
        /// </summary>
        public static bool IsEmailAddress(this string text)
        {
            return !string.IsNullOrEmpty(text) && Regex.IsMatch(text, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
