// Stand-in for QuickOutline Outline: the outline drawn around a renderer's object (values kept, nothing drawn).
using UnityEngine;

public class Outline : MonoBehaviour
{
    public enum Mode { OutlineAll, OutlineVisible, OutlineHidden, OutlineAndSilhouette, SilhouetteOnly }

    public Mode OutlineMode { get; set; } = Mode.OutlineAll;
    public Color OutlineColor { get; set; } = Color.white;
    public float OutlineWidth { get; set; } = 2f;
}
