using UnityEngine;

namespace Dravinor
{
    /// <summary>
    /// Rotates the item to face the assigned target.
    /// </summary>
    public class LookAt : MonoBehaviour
    {
        public Transform LookAtTarget;

        private void Update()
        {
            if (LookAtTarget != null) {
                // Runs every frame and uses the target's up vector, so the item rolls along with
                // the target.
                transform.LookAt(LookAtTarget.transform, LookAtTarget.transform.up);
            }
        }
    }
}
