/*
 * Loads one fight card's settings from a row of key/value pairs and answers whether the card is
 * offered right now. Populate resets the numeric defaults, sends every key through a switch, and
 * then looks up the ticket currency and the league through their data managers. PopulateOld reads
 * the same keys by name with per-key defaults but looks up neither. Both loaders turn art names
 * into UI/FightCards/ paths, parse bracketed color lists, and read StartTime and EndTime either as
 * dates or as weekday names. CheckAvailability then uses the Daily flag set during loading to
 * choose between the league's Active state and a weekday match against server UTC time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using MisaFen;

public class FightCardData : LoadableData
{
    /// <summary>
    /// The art paths already carry the UI/FightCards/ prefix. Each one is null when its source
    /// value is missing or empty, so callers test for null rather than for an empty string.
    /// </summary>
    private string _BattleHubImageOTA;
    private string _FightCardHubImageOTA;
    private string _BattleHubTileArt;
    /// <summary>
    /// Colors start as the all-zero default Color (transparent black). They change only when a
    /// color string is parsed by GetColorFromString.
    /// </summary>
    private Color _PrimaryColor_1;
    private Color _PrimaryColor_2;
    private Color _SecondaryColor_1;
    private Color _SecondaryColor_2;
    private string _TicketID;
    private int _TicketCost;
    private int _OpponentNum;
    private int _SlotNum;
    private float _LowestTalent;
    private float _ModifierAjustment;
    public float _BotMoveMod;
    private int _MinSuperstarsRequired;
    private string _SlotID_1;
    private string _SlotID_2;
    private string _SlotID_3;
    private string _LeagueID;
    private string _RewardID;
    private string _LootTableID;
    public string _BotConstructID;
    private string _EventCarouselID;
    /// <summary>
    /// Only Populate sets this field, and it stays 0 when the key is absent.
    /// </summary>
    private int _FreePlays = 0;
    private float _FCDifficultyMod;
    private int _NumOfMatches;
    private int _MinTalentScore;
    private int _DefaultSlope;
    private int _DefaultMaxPoint;

    public string BattleHubImageOTA { get { return _BattleHubImageOTA; } }
    public string CardHubImageOTA { get { return _FightCardHubImageOTA; } }
    public string BattleHubTileArt { get { return _BattleHubTileArt; } }
    public Color PrimaryColor_1 { get { return _PrimaryColor_1; } }
    public Color PrimaryColor_2 { get { return _PrimaryColor_2; } }
    public Color SecondaryColor_1 { get { return _SecondaryColor_1; } }
    public Color SecondaryColor_2 { get { return _SecondaryColor_2; } }
    public string TicketID { get { return _TicketID; } }
    public int TicketCost { get { return _TicketCost; } }
    public int OpponentNum { get { return _OpponentNum; } }
    public int SlotNum { get { return _SlotNum; } }
    public float LowestTalent { get { return _LowestTalent; } }
    public float ModifierAdjustment { get { return _ModifierAjustment; } }
    public float BotMoveMod { get { return _BotMoveMod; } }
    public int MinSuperstarsRequired { get { return _MinSuperstarsRequired; } }
    public string SlotID_1 { get { return _SlotID_1; } }
    public string SlotID_2 { get { return _SlotID_2; } }
    public string SlotID_3 { get { return _SlotID_3; } }
    public LeagueData League { get; private set; }
    public string RewardID { get { return _RewardID; } }
    public string LootTableID { get { return _LootTableID; } }
    public string BotConstructID { get { return _BotConstructID; } }
    /// <summary>
    /// StartTime and EndTime keep DateTime's default value when their text is empty or is not a
    /// date. When the text is not a date, it is read as a weekday instead.
    /// </summary>
    public System.DateTime StartTime { get; protected set; }
    public System.DateTime EndTime { get; protected set; }
    /// <summary>
    /// Set from the first weekday name in StartTime or EndTime text that fails date parsing. In
    /// PopulateOld, if both fail, the EndTime value wins because it is parsed second.
    /// </summary>
    public DayOfWeek DayActive { get; protected set; }
    public string EventCarouselID { get { return _EventCarouselID; } }
    public int FreePlays { get { return _FreePlays; } }
    public float FCDifficultyMod { get { return _FCDifficultyMod; } }
    public int NumOfMatches { get { return _NumOfMatches; } }
    public int MinTalentScore { get { return _MinTalentScore; } }
    public int DefaultSlope { get { return _DefaultSlope; } }
    public int DefaultMaxPoint { get { return _DefaultMaxPoint; } }
    public CurrencyData TicketCurrency { get; private set; }

    /// <summary>
    /// Reads each key by name through TFUtils. The tuning values fall back to 0.33, 0.8, 12, 500,
    /// 100 and 9, and optional text falls back to an empty string. Unlike Populate, it leaves
    /// League and TicketCurrency untouched, yet CheckAvailability reads League for any card that is
    /// not daily.
    /// </summary>
    public void PopulateOld(Dictionary<string, System.Object> paramsDict)
    {
        ID = TFUtils.LoadString(paramsDict, "FightCardID");
        _TicketID = TFUtils.LoadString(paramsDict, "TicketID");
        _TicketCost = TFUtils.LoadInt(paramsDict, "TicketCost");
        _OpponentNum = TFUtils.LoadInt(paramsDict, "OpponentNum");
        _SlotNum = TFUtils.LoadInt(paramsDict, "FightCardSlotNum");
        _LowestTalent = TFUtils.LoadFloat(paramsDict, "FightCardLowestTalentMod");
        _ModifierAjustment = TFUtils.LoadFloat(paramsDict, "FightCardModifierAdjustment");
        _BotMoveMod = TFUtils.LoadFloat(paramsDict, "MovePercentMod", 0.33f);
        _MinSuperstarsRequired = TFUtils.LoadInt(paramsDict, "MinSuperstarsRequired");
        _SlotID_1 = TFUtils.LoadString(paramsDict, "SlotID_1");
        _SlotID_2 = TFUtils.LoadString(paramsDict, "SlotID_2");
        _SlotID_3 = TFUtils.LoadString(paramsDict, "SlotID_3");
        _LeagueID = TFUtils.LoadString(paramsDict, "LeagueID");        
        _RewardID = TFUtils.LoadString(paramsDict, "RewardID");
        _LootTableID = TFUtils.LoadString(paramsDict, "LootTableID");
        _BotConstructID = TFUtils.LoadString(paramsDict, "BotConstructionID");
        _EventCarouselID = TFUtils.LoadString(paramsDict, "EventCarouselID", string.Empty);
        _FCDifficultyMod = TFUtils.LoadFloat(paramsDict, "FCDifficultyMod", 0.8f);
        _NumOfMatches = TFUtils.LoadInt(paramsDict, "NumOfMatches", 12);
        _MinTalentScore = TFUtils.LoadInt(paramsDict, "MinTalentScore", 500);
        _DefaultSlope = TFUtils.LoadInt(paramsDict, "DefaultSlope", 100);
        _DefaultMaxPoint = TFUtils.LoadInt(paramsDict, "DefaultMaxPoint", 9);

        // An empty art name maps to null rather than to a path that is only the prefix.
        string fileName = TFUtils.LoadString(paramsDict, "BackgroundOTAArt", string.Empty);
        _FightCardHubImageOTA = !string.IsNullOrEmpty(fileName) ? "UI/FightCards/" + fileName : null;
        fileName = TFUtils.LoadString(paramsDict, "BattleHubOTAArt", string.Empty);
        _BattleHubImageOTA = !string.IsNullOrEmpty(fileName) ? "UI/FightCards/" + fileName : null;
        fileName = TFUtils.LoadString(paramsDict, "BattleHubPlate", string.Empty);
        _BattleHubTileArt = !string.IsNullOrEmpty(fileName) ? "UI/FightCards/" + fileName : null;

        string colorInString = TFUtils.LoadString(paramsDict, "PrimaryColor_1");
        _PrimaryColor_1 = GetColorFromString(colorInString);

        colorInString = TFUtils.LoadString(paramsDict, "PrimaryColor_2");
        _PrimaryColor_2 = GetColorFromString(colorInString);

        colorInString = TFUtils.LoadString(paramsDict, "SecondaryColor_1");
        _SecondaryColor_1 = GetColorFromString(colorInString);

        colorInString = TFUtils.LoadString(paramsDict, "SecondaryColor_2");
        _SecondaryColor_2 = GetColorFromString(colorInString);

        // A StartTime that parses as an invariant-culture date sets StartTime. Any other text
        // marks the card Daily and takes the weekday name before the first comma, ignoring case,
        // so "monday,Thursday" gives Monday. A name that is not a DayOfWeek makes Enum.Parse throw
        // out of the loader.
        string timeText = TFUtils.LoadString(paramsDict, "StartTime", string.Empty);
        if (timeText != string.Empty)
        {
            try
            {				
                StartTime = DateTime.Parse(timeText, CultureInfo.InvariantCulture);				
            }
            catch (Exception)
            {
                Daily = true;
                string[] dayOfWeeks = timeText.Split(',');
                DayActive = (DayOfWeek)Enum.Parse(typeof(DayOfWeek), dayOfWeeks[0], true);
            }
        }

        // Unlike StartTime, an EndTime that is not a date sets DayActive but does not set Daily.
        timeText = TFUtils.LoadString(paramsDict, "EndTime", string.Empty);
        if (timeText != string.Empty)
        {
            try
            {			
                EndTime = DateTime.Parse(timeText, CultureInfo.InvariantCulture);				
            }
            catch (Exception)
            {
                string[] dayOfWeeks = timeText.Split(',');
                DayActive = (DayOfWeek)Enum.Parse(typeof(DayOfWeek), dayOfWeeks[0], true);
            }
        }
    }

    /// <summary>
    /// Becomes true once a StartTime value fails date parsing. Neither loader sets it back to
    /// false.
    /// </summary>
    public bool Daily = false;
    /// <summary>
    /// Turns every value into a string, with null becoming empty, and dispatches it on its key;
    /// unknown keys are ignored. Because the keys arrive in dictionary order, the ticket and league
    /// lookups wait until after the loop, when both IDs are final.
    /// </summary>
    public override void Populate(Dictionary<string, object> dict)
    {
        // The defaults are reset first because the switch assigns these fields only when their key
        // is present in the row.
        _BotMoveMod = 0.33f;
        _FCDifficultyMod = 0.8f;
        _NumOfMatches = 12;
        _MinTalentScore = 500;
        _DefaultSlope = 100;
        _DefaultMaxPoint = 9;
        foreach (var item in dict)
        {
            string str = item.Value != null ? item.Value.ToString() : string.Empty;
            switch (item.Key)
            {
                case "FightCardID":
                    ID = str;
                    break;
                case "TicketID":
                    _TicketID = str;
                    break;
                case "TicketCost":
                    _TicketCost = TFUtils.GetIntValue(str);
                    break;
                case "OpponentNum":
                    _OpponentNum = TFUtils.GetIntValue(str);
                    break;
                case "FightCardSlotNum":
                    _SlotNum = TFUtils.GetIntValue(str);
                    break;
                case "FightCardLowestTalentMod":
                    _LowestTalent = TFUtils.GetFloatValue(str);
                    break;
                case "FightCardModifierAdjustment":
                    _ModifierAjustment = TFUtils.GetFloatValue(str);
                    break;
                case "MovePercentMod":
                    // The parser is given the same fallback value as the reset above.
                    _BotMoveMod = TFUtils.GetFloatValue(str, 0.33f);
                    break;
                case "MinSuperstarsRequired":
                    _MinSuperstarsRequired = TFUtils.GetIntValue(str);
                    break;
                case "SlotID_1":
                    _SlotID_1 = str;
                    break;
                case "SlotID_2":
                    _SlotID_2 = str;
                    break;
                case "SlotID_3":
                    _SlotID_3 = str;
                    break;
                case "LeagueID":
                    _LeagueID = str;
                    break;
                case "RewardID":
                    _RewardID = str;
                    break;
                case "LootTableID":
                    _LootTableID = str;
                    break;
                case "BotConstructionID":
                    _BotConstructID = str;
                    break;
                case "EventCarouselID":
                    _EventCarouselID = str;
                    break;
                case "BackgroundOTAArt":
                    _FightCardHubImageOTA = string.IsNullOrEmpty(str) ? null : "UI/FightCards/" + str;
                    break;
                case "BattleHubOTAArt":
                    _BattleHubImageOTA = string.IsNullOrEmpty(str) ? null : "UI/FightCards/" + str;
                    break;
                case "BattleHubPlate":
                    _BattleHubTileArt = string.IsNullOrEmpty(str) ? null : "UI/FightCards/" + str;
                    break;
                case "PrimaryColor_1":
                    // A blank or whitespace-only color cell never reaches GetColorFromString, so
                    // the current color stays in place.
                    if (str.Trim().Length > 0) _PrimaryColor_1 = GetColorFromString(str);
                    break;
                case "PrimaryColor_2":
                    if (str.Trim().Length > 0) _PrimaryColor_2 = GetColorFromString(str);
                    break;
                case "SecondaryColor_1":
                    if (str.Trim().Length > 0) _SecondaryColor_1 = GetColorFromString(str);
                    break;
                case "SecondaryColor_2":
                    if (str.Trim().Length > 0) _SecondaryColor_2 = GetColorFromString(str);
                    break;
                case "FreePlays":
                    _FreePlays = TFUtils.GetIntValue(str);
                    break;
                case "FCDifficultyMod":
                    _FCDifficultyMod = TFUtils.GetFloatValue(str, 0.8f);
                    break;
                case "MinTalentScore":
                    _MinTalentScore = TFUtils.GetIntValue(str, 500);
                    break;
                case "DefaultSlope":
                    _DefaultSlope = TFUtils.GetIntValue(str, 100);
                    break;
                case "DefaultMaxPoint":
                    _DefaultMaxPoint = TFUtils.GetIntValue(str, 9);
                    break;
                case "StartTime":
                    if (str != string.Empty)
                    {
                        try
                        {
                            StartTime = DateTime.Parse(str, CultureInfo.InvariantCulture);
                        }
                        catch (Exception)
                        {
                            // The same weekday fallback as in PopulateOld applies: start text that
                            // is not a date makes the card daily.
                            Daily = true;
                            string[] dayOfWeeks = str.Split(',');
                            DayActive = (DayOfWeek)Enum.Parse(typeof(DayOfWeek), dayOfWeeks[0], true);
                        }
                    }
                    break;
                case "EndTime":
                    if (str != string.Empty)
                    {
                        try
                        {
                            EndTime = DateTime.Parse(str, CultureInfo.InvariantCulture);
                        }
                        catch (Exception)
                        {
                            string[] dayOfWeeks = str.Split(',');
                            DayActive = (DayOfWeek)Enum.Parse(typeof(DayOfWeek), dayOfWeeks[0], true);
                        }
                    }
                    break;
            }
        }
        // The currency is looked up only for a non-empty ticket ID, so TicketCurrency stays unset
        // for cards without a ticket. The league is looked up in every case.
        if (!string.IsNullOrEmpty(_TicketID))
        {
            TicketCurrency = GetData<CurrencyDataManager, CurrencyData>(_TicketID, false);
        }

        League = GetData<LeagueDataManager, LeagueData>(_LeagueID, false);
    }

    /// <summary>
    /// Strips square brackets, splits on commas and scales each component from 0–255 to 0–1. For
    /// "[255,128,0]" this gives (1, 0.502, 0) with Unity's default alpha of 1. A fourth part is
    /// read as alpha, so "[255,0,0,128]" gives alpha 0.502, and parts beyond four are ignored.
    /// Fewer than three parts make the index access throw.
    /// </summary>
    private Color GetColorFromString(string color)
    {
        string format = color.Replace("[", string.Empty);
        format = format.Replace("]", string.Empty);
        string[] colors = format.Split(',');
        if (colors.Length > 3)
        {
            float r = float.Parse(colors[0]) / 255f;
            float g = float.Parse(colors[1]) / 255f;
            float b = float.Parse(colors[2]) / 255f;
            float alpha = float.Parse(colors[3]) / 255f;

            return new Color(r, g, b, alpha);
        }

        float rr = float.Parse(colors[0]) / 255f;
        float gg = float.Parse(colors[1]) / 255f;
        float bb = float.Parse(colors[2]) / 255f;
        return new Color(rr, gg, bb);
    }

    /// <summary>
    /// Cards that are not daily follow their league's Active flag, so League must already be set.
    /// Daily cards are available only when the server-UTC weekday equals DayActive; for example,
    /// DayActive Friday holds for the whole of Friday in UTC.
    /// </summary>
    public bool CheckAvailability()
    {
        if (!Daily)
        {
            return League.Active;            
        }
        else
        {
            return TFUtils.ServerTimeUtc.DayOfWeek == DayActive;
        }
    }
}
