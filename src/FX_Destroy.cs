/*
 * Attaches a VFX_ParticleCleanup component to each particle system under this object, inactive
 * ones included, then destroys obj, or this object when it is unassigned, after timer seconds.
 */
using System.Linq;
using UnityEngine;

public class FX_Destroy : MonoBehaviour
{
    public GameObject   obj;
    public float timer = 0;

    private System.Collections.Generic.List<ParticleSystem> pSystems = new System.Collections.Generic.List<ParticleSystem>();


    void Start()
    {
        if (obj == null)
        {
            obj = gameObject;
        }

        var all = GetComponentsInChildren<ParticleSystem>(true);
        pSystems = all.ToList();
        foreach(var p in pSystems)
        {
            p.gameObject.AddComponent<VFX_ParticleCleanup>();
        }

        Destroy(obj, timer);
    }

    void OnDestroy()
    {
        Renderer  r = GetComponent<Renderer>();
        // Reading materials gives this renderer its own material instances, which are destroyed
        // immediately on teardown.
        if (r != null && r.materials != null)
        {
            foreach (Material material in r.materials)
                DestroyImmediate(material);
        }
    }
}
