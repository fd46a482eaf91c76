using UnityEngine;

namespace Dravinor
{
    public static class GameObjectExtensions
    {
        /// <summary>
        /// Extension to recursively assign layers to a game object.
        /// </summary>
        /// <param name="gameObject">Game object.</param>
        /// <param name="layer">Layer.</param>
        public static void RecurseAssignLayer(this GameObject gameObject, int layer)
        {
            if (gameObject == null)
                return;

            gameObject.layer = layer;
            foreach (Transform child in gameObject.transform)
            {
                // Redundant with the recursive call, which sets the same layer again.
                child.gameObject.layer = layer;
                child.gameObject.RecurseAssignLayer(layer);
            }
        }
    }
}
