/*
 * Destroys the material instances of a hierarchy when its objects are destroyed: the root
 * component adds a non-root copy to each Renderer and ParticleSystem on or beneath it, inactive
 * ones included, and each component frees its own renderer's materials in OnDestroy.
 */
using UnityEngine;

public class AutoReleaseMaterial : MonoBehaviour
{
    /// <summary>
    /// Cleared on the added copies so that their Start does not spread the component a second time.
    /// </summary>
    [System.NonSerialized]
    public bool IsRoot = true;

    // Use this for initialization
    void Start()
    {
        if (IsRoot)
        {
            foreach (Renderer r in this.GetComponentsInChildren<Renderer>(true))
            {
                r.gameObject.AddComponent<AutoReleaseMaterial>().IsRoot = false;
            }

            foreach (ParticleSystem ps in this.GetComponentsInChildren<ParticleSystem>(true))
            {
                ps.gameObject.AddComponent<AutoReleaseMaterial>().IsRoot = false;
            }
        }
    }

    void OnDestroy()
    {
        Renderer r = this.GetComponent<Renderer>();
        if (r != null && r.materials != null)
        {
            {
                foreach (Material m in r.materials)
                {
                    DestroyImmediate(m);
                }
            }
        }
    }
}
