using UnityEngine;
using MisaFen;

/// <summary>
/// Also involved in the shaking of the box, but relies on an animation clip to shake the gachabox itself.
/// To attach to an empty gameobject placed at the node where you want to spawn the gacha box open vfx
/// Beware! the order the setter functions are inserted into the animation clip is Very important.
/// It is advisable that you put the box open vfx near the end, but earlier than "grand finale"
/// VFX/Gacha/LORNETIA_Gacha_Wobble is the "Wobble" clip
/// VFX/Gacha/LORNETIA_Gacha_Wobble_Slide is the "slide up" clip
/// </summary>
public class GachaBoxScript : MonoBehaviour
{

    public GameObject GachaOpenVFXSpawnPoint;
    public GameObject GachaBoxOpenVFXPrefab;
    public GameObject CardSpawnClampObject;


    /// <summary>
    /// Meant to be called from an animation event; does nothing if the prefab or spawn point is
    /// unset.
    /// </summary>
    public void SpawnBoxOpenVFX()
    {
        if (GachaBoxOpenVFXPrefab != null && GachaOpenVFXSpawnPoint != null)
        {
            GameObject vfx = GachaOpenVFXSpawnPoint.InstantiateAsChild(GachaBoxOpenVFXPrefab);
            // The effect takes the spawn point's layer so the same camera renders it.
            vfx.ChangeLayer(GachaOpenVFXSpawnPoint.layer);
        }
    }

} // GachaBoxScript
