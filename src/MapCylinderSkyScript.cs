/*
 * Textures the sky, moon and skyline planes from a map theme, and slides the skyline between two
 * bound objects as the map cylinder spins. PopulateBGObjects loads each texture from the theme's
 * texture bundle. It assigns a texture only when the target object exists and the load returns a
 * Texture. Update reads the spin script on MapCylinderController every frame and turns its current
 * angle into a fraction of the clamp range. It then lerps the skyline position from
 * SkyLineObjectBounds[0] toward SkyLineObjectBounds[1] by that fraction.
 */
using UnityEngine;
using MisaFen;

public class MapCylinderSkyScript : MonoBehaviour
{
    public GameObject[] SkyLineObjectBounds;
    public GameObject SkyPlane;
    public GameObject SkyMoonPlane;
    public GameObject SkyLineObject;

    /// <summary>
    /// Last computed fraction of the spin range; only Update writes it, recomputing it every frame.
    /// </summary>
    private float ratio = 0;

	public void Start ()
    {
    }


    // Put Texture in place of received theme
    public void PopulateBGObjects(MapThemeData themeData)
    {
        AssetBundleType type = LORNETIAResourceManager.Instance.LoadSSFromODB() ? AssetBundleType.ODB : AssetBundleType.None;
        AssetBundle bundle = themeData.mapAssetBundle;
        bundle = themeData.mapTexAssetBundle;

        if (SkyPlane != null)
        {
            Texture temp_texture = LORNETIAResourceManager.Instance.LoadResource(bundle, themeData.MeshTexSky, type, false) as Texture;
            if (temp_texture != null)
            {
                SkyPlane.GetComponent<Renderer>().sharedMaterial.SetTexture("_MainTex", temp_texture);
            }
        }

        if (SkyMoonPlane != null)
        {
            Texture temp_texture = LORNETIAResourceManager.Instance.LoadResource(bundle, themeData.MeshTexSkyMoon, type, false) as Texture;
            if (temp_texture != null)
            {
                SkyMoonPlane.GetComponent<Renderer>().sharedMaterial.SetTexture("_MainTex", temp_texture);
            }
        }

        if (SkyLineObject != null)
        {
            Texture temp_texture = LORNETIAResourceManager.Instance.LoadResource(bundle, themeData.MeshTexSkyline, type, false) as Texture;
            if (temp_texture != null)
            {
                SkyLineObject.GetComponent<Renderer>().sharedMaterial.SetTexture("_MainTex", temp_texture);
            }
        }
    }

    private void Update()
    {
        if (SkyLineObject == null)
            return;

        // At least two bounds are needed because the lerp reads entries 0 and 1.
        if (SkyLineObjectBounds.Length <= 1)
            return;

        if (SkyLineObjectBounds[0] == null || SkyLineObjectBounds[1] == null)
            return;

        if (MapCylinderSpinWithMouse.UseEulerLimit)
        {
            // Example: with MinClamp 3 and MaxClamp 260, a CurrentAngleEuler of 128.5 gives 128.5
            // / 257 = 0.5, putting the skyline halfway between the bounds; an angle of 0 gives 0,
            // the first bound.
            ratio = (MapCylinderController.Instance.CylinderSpinScript.CurrentAngleEuler) / (MapCylinderController.Instance.CylinderSpinScript.MaxClamp - MapCylinderController.Instance.CylinderSpinScript.MinClamp);
        }
        else
        {
            ratio = (MapCylinderController.Instance.CylinderSpinScript.CurrentAngle.x) / (MapCylinderController.Instance.CylinderSpinScript.MaxAngle.x - MapCylinderController.Instance.CylinderSpinScript.MinAngle.x);
        }
        // Vector3.Lerp clamps the ratio to 0..1, so angles outside the range hold the skyline at
        // the nearer bound.
        SkyLineObject.transform.position = Vector3.Lerp(SkyLineObjectBounds[0].transform.position, SkyLineObjectBounds[1].transform.position, ratio);
    }
}
