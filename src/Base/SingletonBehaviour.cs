/*
 * Gives each derived MonoBehaviour type one shared instance, held in a static field per closed
 * generic type; Instance resolves it lazily and Awake keeps only the first component that claims
 * it.
 */
using UnityEngine;

namespace Dravinor.Base
{
    public abstract class SingletonBehaviour<DerivedType> : MonoBehaviour where DerivedType : SingletonBehaviour<DerivedType>
    {
        protected static DerivedType instance;

        public static DerivedType Instance
        {
            get
            {
                if (instance == null)
                {
                    // Looks up an existing component in the scene first, and only creates a new
                    // GameObject named after the type when that search finds none.
                    instance = FindObjectOfType<DerivedType>();

                    if (instance == null) // If instance of singleton doesn't exist, create a GameObject to hold it
                    {
                        GameObject obj = new GameObject(typeof(DerivedType).Name);
                        instance = obj.AddComponent<DerivedType>();
                    }
                }

                // Return instance of singleton
                return instance;
            }
        }

        protected virtual void Awake()
        {
            DontDestroyOnLoad(this);
            if (instance == null)
            {
                instance = (DerivedType)this;
            }
            else if (instance != this)
            {
                Destroy(gameObject);
            }
        }

    }
}
