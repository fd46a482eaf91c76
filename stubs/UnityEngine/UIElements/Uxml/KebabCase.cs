// Stand-in for Unity UI Toolkit's C#-name to UXML/USS-name conversion: "IsCollapsed" -> "is-collapsed".
using System.Text;

namespace UnityEngine.UIElements
{
    internal static class KebabCase
    {
        internal static string From(string name)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (char.IsUpper(c) && i > 0)
                {
                    char prev = name[i - 1];
                    bool nextLower = i + 1 < name.Length && char.IsLower(name[i + 1]);
                    if (char.IsLower(prev) || char.IsDigit(prev) || (char.IsUpper(prev) && nextLower)) sb.Append('-');
                }
                sb.Append(char.ToLowerInvariant(c));
            }
            return sb.ToString();
        }
    }
}
