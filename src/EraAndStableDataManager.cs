/*
 * Loads era and stable rows from Blueprints/db_EraAndStableGroup.json. It maps colour ids to gem
 * types and loads era logos into UI images through the resource manager's on-demand texture
 * loader.
 */
using System.IO;
using UnityEngine.UI;

using MisaFen;

public class EraAndStableDataManager : DataManager<EraAndStableDataManager, EraAndStableData>
{
    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_EraAndStableGroup.json");
    }

    /// <summary>
    /// Only exact ids match; "Color_Red" gives Red. Any other string, including null, falls through
    /// to None.
    /// </summary>
    public GemType GetGemTypeForClass(string _color_era_id)
    { 
        switch (_color_era_id)
        {
            case "Color_Black": return GemType.Black;
            case "Color_Red": return GemType.Red;
            case "Color_Purple": return GemType.Purple;
            case "Color_Blue": return GemType.Blue;
            case "Color_Yellow": return GemType.Yellow;
            case "Color_Green": return GemType.Green;
        }

        return GemType.None;
    }

    public void LoadEraIconFromODL(int idx, Image im)
    { 
        EraAndStableData eraData = GetData(idx);
        LoadEraIconFromODL(eraData,im);
    }

    public void LoadEraIconFromODL(EraAndStableData eraData, Image im)
    {
        LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(eraData.LogoTexture, im, null, null, false, true, null, 0.5f);
               
    }

    /// <summary>
    /// Takes the logo from a gacha feature instead of a table row, with the same loader arguments.
    /// </summary>
    public void LoadEraIconFromODL(GachaFeaturedFeature f, Image im)
    {
        LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(f.logo_texture, im, null, null, false, true, null, 0.5f);
    }
}
