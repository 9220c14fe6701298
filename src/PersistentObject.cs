using UnityEngine;

/// <summary>
/// Marks an object that outlives scene loads; screens that reset canvases leave everything under
/// it alone.
/// </summary>
public class PersistentObject : MonoBehaviour
{
    void Awake()
    {
        if (transform.parent == null)
        {
            DontDestroyOnLoad(gameObject);
        }
    }
}
