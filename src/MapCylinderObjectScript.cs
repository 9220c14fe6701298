/*
 * Applies a map theme's textures to the cylinder, street and traffic meshes, then hands chosen
 * objects over to the shared MapCylinderController. PopulateBGObjects loads each texture from the
 * theme's texture bundle through LORNETIAResourceManager. It writes a texture into a material's
 * _MainTex only when the load returns a Texture. It then re-parents the ObjectsToUnParent entries
 * under the controller and registers them with its spin script, which rotates them by hand.
 * DeleteUnparentedObject destroys those same objects, because once re-parented they are no longer
 * children of this object.
 */
using MisaFen;
using UnityEngine;

public class MapCylinderObjectScript : MonoBehaviour
{
    public GameObject CylinderObj;
    public GameObject StreetObj;
    public GameObject[] TrafficObjects;
    public GameObject[] ObjectsToUnParent;

    // Put Texture in place of received theme
    public void PopulateBGObjects(MapThemeData themeData)
    {
        // The ODB bundle type is used only when the resource manager reports LoadSSFromODB;
        // otherwise None is passed to every load below.
        AssetBundleType type = LORNETIAResourceManager.Instance.LoadSSFromODB() ? AssetBundleType.ODB : AssetBundleType.None;
        AssetBundle bundle = themeData.mapAssetBundle;
        bundle = themeData.mapTexAssetBundle;

        Texture temp_texture = LORNETIAResourceManager.Instance.LoadResource(bundle, themeData.MeshTexCylinder, type, false) as Texture;
        if (temp_texture != null)
        {
            // sharedMaterial is written, so every renderer sharing this material shows the new
            // texture.
            CylinderObj.GetComponent<Renderer>().sharedMaterial.SetTexture("_MainTex", temp_texture);
        }

        if (StreetObj != null)
        {
            temp_texture = LORNETIAResourceManager.Instance.LoadResource(bundle, themeData.MeshTexStreet, type, false) as Texture;
            if (temp_texture != null)
            {
                StreetObj.GetComponent<Renderer>().sharedMaterial.SetTexture("_MainTex", temp_texture);
            }
        }

        // The traffic texture is loaded once and applied to every non-null traffic object; a
        // failed load leaves all their materials unchanged.
        temp_texture = LORNETIAResourceManager.Instance.LoadResource(bundle, themeData.MeshTexTraffic, type, false) as Texture;
        foreach (GameObject o in TrafficObjects)
        {
            if (o == null)
                continue;
            if (temp_texture != null)
            {
                o.GetComponent<Renderer>().sharedMaterial.SetTexture("_MainTex", temp_texture);
            }
        }

        // The list is cleared before refilling, so repeated calls do not register the same objects
        // twice.
        MapCylinderController.Instance.CylinderSpinScript.ObjectsToSpinIndividually.Clear();
        foreach (GameObject o in ObjectsToUnParent)
        {
            if (o == null)
                continue;
            o.transform.SetParent(MapCylinderController.Instance.transform);
            MapCylinderController.Instance.CylinderSpinScript.ObjectsToSpinIndividually.Add(o);
        }
    }

    public void DeleteUnparentedObject()
    {
        foreach (GameObject o in ObjectsToUnParent)
        {
            GameObject buf = o;
            Destroy(buf);
        }
    }
}
