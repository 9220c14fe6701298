using System.Collections.Generic;
using MisaFen;
using UnityEngine;

/// <summary>
/// The superstar enhance (promote) popup; GetSSEnhanceInfoAtNextRarity lists what the wrestler gains
/// at the next rarity: more talent, more health and each newly unlocked move.
/// </summary>
public class RosterSuperstarEnhancePopupController : UIScreen
{
    public override void Setup()
    {
    }

    public static List<EnhanceInfo> GetSSEnhanceInfoAtNextRarity(WrestlerItem wrestler)
    {
        List<EnhanceInfo> list = new List<EnhanceInfo>();
        WrestlerItem next = wrestler != null ? wrestler.CreateNextSS(false) : null;
        if (next == null)
        {
            return list;
        }

        if (next.Talent > wrestler.Talent)
        {
            list.Add(NewInfo(EnhanceInfo.InfoType.UpTalent));
        }
        if (next.HP > wrestler.HP)
        {
            list.Add(NewInfo(EnhanceInfo.InfoType.UpHealth));
        }
        for (int i = wrestler.GetUnlockedAbilityCount(); i < next.GetUnlockedAbilityCount(); ++i)
        {
            list.Add(NewInfo(EnhanceInfo.InfoType.NewMove));
        }
        return list;
    }

    private static EnhanceInfo NewInfo(EnhanceInfo.InfoType type)
    {
        EnhanceInfo info = new EnhanceInfo();
        info.Type = type;
        info.IconSprite = Singleton<SharedSpritesHolder>.HasInstance ? Singleton<SharedSpritesHolder>.Instance.GetSSEnhanceTypeIcon(type) : null;
        return info;
    }
}
