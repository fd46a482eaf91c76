// Stand-in for UnityEngine.UIElements.ThemeStyleSheet (Unity UI Toolkit): the theme a PanelSettings uses.
namespace UnityEngine.UIElements
{
    public class ThemeStyleSheet : StyleSheet
    {
    }
}
