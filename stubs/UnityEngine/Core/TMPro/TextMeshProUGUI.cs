// Stand-in for TMPro.TextMeshProUGUI (TextMesh Pro package): UI text values.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text { }
}
