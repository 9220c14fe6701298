/*
 * One preview tile. Populate asks the resource manager to load the texture into im and shows the
 * path. When a Texture2D arrives, the callback sizes the image to the texture's pixel size.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MisaFen;

public class DebugODLTileScript : MonoBehaviour
{
    
    public Image im;
    public Image bg;
    public LORNETIATextMeshProUGUI pathLabel;



    public void Start() {}



    public void Populate(string path)
    {
        LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(path, im, null, ReturnTextureFromODL, false, true, null, 0.5f);

        pathLabel.text = path;
    }

    void ReturnTextureFromODL(string name, Texture _loadedTexture, object obj)
    {
        // A null texture or one that is not a Texture2D leaves the image size unchanged.
        Texture2D tex = _loadedTexture as Texture2D;
        if(tex != null)
        {
            im.rectTransform.SetWidth(tex.width);

            im.rectTransform.SetHeight(tex.height);
        }
    }
}
