using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using MisaFen;

/// <summary>
/// Faction logos: looks a logo up by its ID (the alliance's Symbol) and gives its sprite from the
/// app's resources, or loads its icon on demand into an image.
/// </summary>
public class AllianceLogoDataManager : DataManager<AllianceLogoDataManager, AllianceLogoData>
{
    /// <summary>
    /// Resource folder of the logo images; a logo's Filename is the name within it.
    /// </summary>
    public const string LOGO_PATH = "UI/AllianceLogos/";

    private Dictionary<string, Sprite> mSprites = new Dictionary<string, Sprite>();

    public AllianceLogoDataManager()
    {
        AddDependency(DataManager<CurrencyDataManager, CurrencyData>.Instance);
    }

    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_AllianceLogos.json");
    }

    public override void Unload()
    {
        base.Unload();
        mSprites.Clear();
    }

    /// <summary>
    /// The logo of lowest Index; null when there are none.
    /// </summary>
    public AllianceLogoData GetDefaultLogoData()
    {
        AllianceLogoData best = null;
        foreach (AllianceLogoData data in DatabaseArray)
        {
            if (best == null || data.Index < best.Index)
            {
                best = data;
            }
        }
        return best;
    }

    /// <summary>
    /// The logo of a symbol (logo ID, or else its file name); null when unknown.
    /// </summary>
    public AllianceLogoData GetLogoData(string symbol)
    {
        if (string.IsNullOrEmpty(symbol))
        {
            return null;
        }
        AllianceLogoData data = GetData(symbol, true);
        return data ?? Find(m => m.Filename == symbol);
    }

    public string GetLogoPath(AllianceLogoData data)
    {
        return LOGO_PATH + data.Filename;
    }

    /// <summary>
    /// The logo's sprite from the app's resources; null when the logo is unknown or not part of
    /// the app (then LoadLogoIconFromODL fetches it).
    /// </summary>
    public Sprite GetSprite(AllianceLogoData data)
    {
        if (data == null)
        {
            return null;
        }
        Sprite sprite;
        if (!mSprites.TryGetValue(data.ID, out sprite))
        {
            sprite = LORNETIAResourceManager.Instance.LoadResource(GetLogoPath(data), typeof(Sprite)) as Sprite;
            mSprites[data.ID] = sprite;
        }
        return sprite;
    }

    public Sprite GetSprite(string symbol)
    {
        return GetSprite(GetLogoData(symbol));
    }

    /// <summary>
    /// Sprite of the player's own faction logo; null without a faction.
    /// </summary>
    public Sprite GetSelfSprite()
    {
        AllianceData alliance = Singleton<AllianceManager>.Instance.PlayerAlliance;
        return alliance == null ? null : GetSprite(alliance.Symbol);
    }

    /// <summary>
    /// Downloads the logo's icon on demand and shows it in the image.
    /// </summary>
    public void LoadLogoIconFromODL(AllianceLogoData data, Image image)
    {
        if (data == null || image == null)
        {
            return;
        }
        LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(GetLogoPath(data), image);
    }

    public void LoadLogoIconFromODL(string symbol, Image image)
    {
        LoadLogoIconFromODL(GetLogoData(symbol), image);
    }
}
