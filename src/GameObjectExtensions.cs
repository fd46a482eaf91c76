using System.Collections.Generic;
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

        /// <summary>
        /// All descendants of a game object, depth first: each child is followed by its own
        /// children, so the first entry is the first direct child.
        /// </summary>
        /// <param name="gameObject">Game object.</param>
        /// <returns>The descendants, without the game object itself.</returns>
        public static List<GameObject> GetAllChildren(this GameObject gameObject)
        {
            List<GameObject> children = new List<GameObject>();
            if (gameObject == null)
                return children;

            foreach (Transform child in gameObject.transform)
            {
                children.Add(child.gameObject);
                children.AddRange(child.gameObject.GetAllChildren());
            }
            return children;
        }

        /// <summary>
        /// The game object itself followed by all its descendants (see GetAllChildren).
        /// </summary>
        /// <param name="gameObject">Game object.</param>
        /// <returns>The game object and its descendants.</returns>
        public static List<GameObject> GetAllChildrenAndSelf(this GameObject gameObject)
        {
            List<GameObject> gameObjects = new List<GameObject>();
            if (gameObject == null)
                return gameObjects;

            gameObjects.Add(gameObject);
            gameObjects.AddRange(gameObject.GetAllChildren());
            return gameObjects;
        }
    }
}
