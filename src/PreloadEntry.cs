/*
 * Serializable record pairing a prefab with a count, its name copied from the prefab.
 */
using UnityEngine;

[System.Serializable]
public class PreloadEntry
{
    public string name;
    public GameObject prefab;
    public int count;

    public PreloadEntry(GameObject pf)
    {
        this.prefab = pf;
        this.name = pf.name;
    }
}
