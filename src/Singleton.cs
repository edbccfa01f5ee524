/*
 * Instance searches the scene for an object of type T whenever the cached reference is null or
 * destroyed, then caches it. If none exists, it logs an error and returns null.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviourBase where T : MonoBehaviourBase
{
    protected static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = (T)FindObjectOfType(typeof(T));

                if (instance == null)
                {
                    Debug.LogError("An instance of " + typeof(T) + " is needed in the scene, but there is none.");
                }
            }

            return instance;
        }
    }

}
