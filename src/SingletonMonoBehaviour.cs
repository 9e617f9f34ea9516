using UnityEngine;

/// <summary>
/// Component singleton. Instance returns the live component of type T: the one registered by its
/// Awake, else one found in the scene, else a new GameObject named after T that carries it and is
/// kept across scene loads.
/// </summary>
public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T mInstance;

    public static T Instance
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = FindObjectOfType<T>();
                if (mInstance == null)
                {
                    GameObject go = new GameObject(typeof(T).Name);
                    DontDestroyOnLoad(go);
                    // AddComponent runs Awake, which registers the instance.
                    mInstance = go.AddComponent<T>();
                }
            }
            return mInstance;
        }
    }

    protected virtual void Awake()
    {
        if (mInstance == null)
        {
            mInstance = this as T;
        }
    }
}
