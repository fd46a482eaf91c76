// Stand-in for TMPro.TextMeshPro (TextMesh Pro package): 3D text, measured in world units.
using UnityEngine;

namespace TMPro
{
    [RequireComponent(typeof(MeshRenderer))]
    public class TextMeshPro : TMP_Text
    {
        // Unity's 3D TextMeshPro measures in world units: 10 points per unit.
        internal override float Scale => 0.1f;
    }
}
