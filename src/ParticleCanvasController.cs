/*
 * Spawns visual effect prefabs onto the shared particle canvas. SpawnVFX creates the effect as a
 * child of the spawn point so it starts at that position, moves it under the canvas, sets z to the
 * default spawn point's depth, and copies the canvas layer. Awake caches the RectTransform before
 * the base singleton setup runs.
 */
using MisaFen;
using UnityEngine;

public class ParticleCanvasController : Singleton<ParticleCanvasController>
{
    public RectTransform rectTransform { get; private set; }

    public Transform VFXSpawnPoint;
    public Transform VFXSpawnPointAbility;
    public bool ForceDisableVFX;

    protected override void Awake()
    {
        this.rectTransform = GetComponent(typeof(RectTransform)) as RectTransform;

        base.Awake();
    }
    
    public GameObject SpawnVFX(GameObject vfxPrefab, Transform spawnPoint = null)
    {
        if (spawnPoint == null)
        {
            spawnPoint = Singleton<ParticleCanvasController>.Instance.VFXSpawnPoint;
        }

        // Instantiating under the spawn point first gives the effect that point's position before
        // it is moved under the canvas.
        GameObject go = spawnPoint.transform.InstantiateAsChild(vfxPrefab);
        go.transform.SetParent(Singleton<ParticleCanvasController>.Instance.transform);
        Vector3 newPos = go.transform.position;
        // Depth always comes from the default spawn point, even when a different spawnPoint was
        // passed in.
        newPos.z = Singleton<ParticleCanvasController>.Instance.VFXSpawnPoint.transform.position.z;
        go.transform.position = newPos;

        go.ChangeLayer(Singleton<ParticleCanvasController>.Instance.gameObject.layer);

        // When ForceDisableVFX is set, the effect is still created and returned, just inactive.
        go.SetActive(!ForceDisableVFX);

        return go;
    }
}
