/*
 * Fills tileParent with debug tiles that preview on-demand loose textures. OnClickPopulate does
 * nothing until ODLPath is set. The coroutine first adds a tile for the dummy path, then waits for
 * the asset bundle manifest. Next it adds one tile per bundle whose name contains ODLPath.
 * OnClickClear destroys all the tiles.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using MisaFen;

public class DebugODLScript : MonoBehaviour
{
    public GameObject Tile;
    public string ODLPath;

    public GameObject tileParent;
    public AssetBundleManifest manifest;
    public string dummy = "UI/Misc/RBE_Logo";

    public void Start() {}

    public void OnClickPopulate()
    {
        if (string.IsNullOrEmpty(ODLPath))
        { return; }

        StartCoroutine(PopulateCo());
    }

    IEnumerator PopulateCo()
    {
        PopulateATile(dummy);//to cache the loading canvas

        // The manifest is requested again on each frame until it is available; a manifest already
        // assigned skips the wait.
        while (manifest == null)
        {
            manifest = LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.GetODLManifest();

            yield return null;
        }

        PopulateTiles();
    }

    void PopulateTiles()
    {
        string[] assetNames = manifest.GetAllAssetBundles();

        foreach (string aName in assetNames)
        {
            if (!aName.Contains(ODLPath))//filter by any path
            { continue; }

            // Both Replace calls remove every match anywhere in the name, so
            // "ondemandloose/ui/foo_hirez" becomes "ui/foo".
            string p = aName.Replace("ondemandloose/", string.Empty);//remove this
            p = p.Replace("_hirez", string.Empty);//remove hi rez

            PopulateATile(p);
        }
    }



    void PopulateATile(string path)
    {
        GameObject tile = tileParent.InstantiateAsChild(Tile);
        // The copy is activated whatever the state of the Tile template.
        tile.SetActive(true);

        DebugODLTileScript tileScript = tile.GetComponent<DebugODLTileScript>();
        tileScript.Populate(path);
    }



    public void OnClickClear()
    {
        tileParent.transform.DestroyAllChildren();
    }
}
