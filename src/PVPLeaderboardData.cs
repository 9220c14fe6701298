/*
 * Holds one PVP league's settings, filled by Populate from a key-value dictionary and exposed
 * through read-only properties. Populate reads each field with a default, puts UI folder prefixes
 * on the texture names and sets the gem color from a hex string. SaveToPlayerPrefs stores only the
 * league ID. LoadFromPlayerPrefs reads that ID back and looks the league up through
 * PVPLeaderboardDataManager.
 */
using JsonFx.Json;
using MisaFen;
using System.Collections.Generic;
using UnityEngine;

public class PVPLeaderboardData : LoadableData
{
    private string _LeagueName;
    private int _RankPointRangeStart;
    private int _RankPointRangeEnd;
    private int _DemotionThreshold;
    private int _PromotionThreshold;
    private string _IconTexture;
    private string _GemTexture;
    private Color _GemColor;
    private int _Division;
    private int _BotMinTalent;
    private int _BotMaxTalent;

    public string LeagueName { get { return _LeagueName; } }
    public int RankPointRangeStart { get { return _RankPointRangeStart; } }
    public int RankPointRangeEnd { get { return _RankPointRangeEnd; } }
    public int DemotionThreshold { get { return _DemotionThreshold; } }
    public int PromotionThreshold { get { return _PromotionThreshold; } }
    public string IconTexture { get { return _IconTexture; } }
    public string GemTexture { get { return _GemTexture; } }
    public Color GemColor { get { return _GemColor; } }
    public int Division { get { return _Division; } }
    public int BotMinTalent { get { return _BotMinTalent; } }
    public int BotMaxTalent { get { return _BotMaxTalent; } }

    public static void SaveToPlayerPrefs(PVPLeaderboardData data)
    {
        // Only the ID is stored, so on load the league's other settings come from the manager's
        // data, not from PlayerPrefs.
        PlayerPrefs.SetString("__pvpLeaderboardData_ID", data.ID);
    }

    public static PVPLeaderboardData LoadFromPlayerPrefs()
    {
        string league_id = PlayerPrefs.GetString("__pvpLeaderboardData_ID");
        // An unset or empty saved ID returns null without asking the manager.
        return (string.IsNullOrEmpty(league_id) ? null : PVPLeaderboardDataManager.Instance.GetData(league_id, true));
    }

    public override void Populate(Dictionary<string, object> dict)
    {
        ID =                    TFUtils.LoadString(dict, "ID", string.Empty);
        _LeagueName =           TFUtils.LoadString(dict, "LeagueName", string.Empty);
        _RankPointRangeStart =  TFUtils.LoadInt(dict, "RankPointRangeStart", 0);
        _RankPointRangeEnd =    TFUtils.LoadInt(dict, "RankPointRangeEnd", 0);
        _DemotionThreshold =    TFUtils.LoadInt(dict, "DemotionThreshold", 0);
        _PromotionThreshold =   TFUtils.LoadInt(dict, "PromotionThreshold", 0);
        // The stored value is a resource path under the UI/PVPLeague folder, not the bare name
        // from the dictionary.
        _IconTexture =          "UI/PVPLeague/" + TFUtils.LoadString(dict, "IconTexture", string.Empty);
        _GemTexture =           "UI/PVPLeagueBG/" + TFUtils.LoadString(dict, "IconTexture", string.Empty);
        // Division's default is -1 when the key is absent, while the other integer fields default
        // to 0.
        _Division =             TFUtils.LoadInt(dict, "Division", -1);
        _BotMinTalent =         TFUtils.LoadInt(dict, "PVPBotMinTalent", 0);
        _BotMaxTalent =         TFUtils.LoadInt(dict, "PVPBotMaxTalent", 0);

        string ipHexColor = TFUtils.TryLoadString(dict, "IconColor");
        // A missing or empty IconColor uses a fixed hex color instead.
        if (!string.IsNullOrEmpty(ipHexColor))
        {
            _GemColor = UnityUtils.ColorFromHex(ipHexColor);
        }
        else
        {
            _GemColor = UnityUtils.ColorFromHex("1FCCDDFF");
        }
    }
}
