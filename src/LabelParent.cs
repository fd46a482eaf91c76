/*
 * Gives label code access to the label prefab and to the materials used for hovering, backgrounds
 * and pins. Unity fills the private SerializeField fields from the inspector. The getters only
 * pass those values out, so the component changes nothing at run time.
 */
using UnityEngine;

namespace Dravinor
{

    public class LabelParent : MonoBehaviour
    {
        /// <summary>
        /// These are set in the editor on the scene object or prefab, so they stay null until
        /// assigned there.
        /// </summary>
        [SerializeField]
        private GameObject labelPrefab;
        [SerializeField]
        private Material buttonHoverMaterial;
        [SerializeField]
        private Material backgroundMaterial;
        [SerializeField]
        private Material pinBackgroundMaterial;
        [SerializeField]
        private Material pinBackgroundActiveMaterial;

        public GameObject GetLabelPrefab()
        {
            return labelPrefab;
        }

        public Material GetButtonHoverMaterial()
        {
            return buttonHoverMaterial;
        }

        public Material GetBackgroundMaterial()
        {
            return backgroundMaterial;
        }

        public Material GetPinBackgroundMaterial()
        {
            return pinBackgroundMaterial;
        }

        public Material GetPinBackgroundActiveMaterial()
        {
            return pinBackgroundActiveMaterial;
        }
    }
}
