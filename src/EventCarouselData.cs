/*
 * Holds one event carousel row: title and tagline, prefabs, a link, a priority, a colour, lists of
 * logos, textures, prize slots, starburst texts, inbox textures and extra images, and an optional
 * date window. Populate splits comma-separated columns into arrays and converts 0–255 colour
 * components to a Unity Color. It also localizes the title and description, parses the dates and
 * turns the prize slot names into RewardEntry arrays. IsActive checks server UTC time against the
 * window and treats a missing bound as open.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using MisaFen;
using UnityEngine;


public class EventCarouselData : LoadableData
{
    #region Public Getters

    public string Title
    {
        get { return _Title; }
    }

    public string Description
    {
        get { return _Description; }
    }

    public string Prefab
    {
        get { return _Prefab; }
    }

    public string MiniPrefab
    {
        get { return _MiniPrefab; }
    }

    /// <summary>
    /// The only property with a setter, so callers can replace the link after loading.
    /// </summary>
    public string LinkUri
    {
        get { return _LinkUri; }
        set { _LinkUri = value; }
    }

    public string LogoTexture
    {
        get { return _LogoTexture; }
    }

    /// <summary>
    /// True only when BGColor has three or more parts.
    /// </summary>
    public bool ColorProvided
    {
        get { return _ColorProvided; }
    }

    public Color Color
    {
        get { return _Color; }
    }

    /// <summary>
    /// 9999 when the row has no Priority column.
    /// </summary>
    public int Priority
    {
        get { return _Priority; }
    }

    /// <summary>
    /// Null when the row has no date, which IsActive treats as no lower bound.
    /// </summary>
    public DateTime? StartDate
    {
        get { return _StartDate; }
    }

    public DateTime? EndDate
    {
        get { return _EndDate; }
    }

    public string[] Logos
    {
        get { return _Logos; }
    }

    public string[] Textures
    {
        get { return _Textures; }
    }

    /// <summary>
    /// Built at the end of Populate from the raw names; an empty column gives an empty array, not
    /// null.
    /// </summary>
    public RewardEntry[] PrizeSlotOption1 { get; private set; }

    public RewardEntry[] PrizeSlotOption2 { get; private set; }

    public string[] StarburstText
    {
        get { return _StarburstText; }
    }

    public string[] StarburstNum
    {
        get { return _StarburstNum; }
    }

    public string[] TexturesForInbox
    {
        get { return _TexturesForInbox; }
    }

    public string[] ExtraImages
    {
        get { return _ExtraImages; }
    }

    #endregion

    #region Implementation

    public override void Populate(Dictionary<string, object> dict)
    {
        ID = TFUtils.LoadString(dict, "ID", string.Empty);
        _Title = TFUtils.LoadString(dict, "Title", string.Empty);
        _Description = TFUtils.LoadString(dict, "Tagline", string.Empty);

        _Prefab = TFUtils.LoadString(dict, "PrefabTemplate", string.Empty);
        // Falls back to "frontEnd_mail_event_tile" when the column is missing.
        _MiniPrefab = TFUtils.LoadString(dict, "MiniPrefabTemplate", "frontEnd_mail_event_tile");
        _LinkUri = TFUtils.LoadString(dict, "LinkUri", string.Empty);
        _Priority = TFUtils.LoadInt(dict, "Priority", 9999);

        string logos = TFUtils.LoadString(dict, "LogoTex", string.Empty);
        string bgColor = TFUtils.LoadString(dict, "BGColor", string.Empty);
        string textures = TFUtils.LoadString(dict, "Textures", string.Empty);
        string prizeSlotOption1 = TFUtils.LoadString(dict, "PrizesSlotOption1", string.Empty);
        string prizeSlotOption2 = TFUtils.LoadString(dict, "PrizesSlotOption2", string.Empty);
        string starburstText = TFUtils.LoadString(dict, "StarburstText", string.Empty);
        string starburstNum = TFUtils.LoadString(dict, "StarburstNum", string.Empty);
        string textures_for_inbox = TFUtils.LoadString(dict, "TexturesForMiniPrefab", string.Empty);

        // Always two slots, read from ExtraImage1 and ExtraImage2, each empty when its column is
        // missing.
        _ExtraImages = new string[2];
        for (int i = 0; i < _ExtraImages.Length; i++)
            _ExtraImages[i] = TFUtils.LoadString(dict, "ExtraImage" + (i + 1), string.Empty);

        _Logos = null;
        _Textures = null;
        _PrizeSlotOption1 = null;
        _PrizeSlotOption2 = null;

        if (!string.IsNullOrEmpty(logos))
        {
            // Split does not trim, so "a, b" keeps the leading space on the second name.
            _Logos = logos.Split(',');
        }

        if (!string.IsNullOrEmpty(textures))
        {
            _Textures = textures.Split(',');
        }

        if (!string.IsNullOrEmpty(prizeSlotOption1))
        {
            _PrizeSlotOption1 = prizeSlotOption1.Split(',');
        }

        if (!string.IsNullOrEmpty(prizeSlotOption2))
        {
            _PrizeSlotOption2 = prizeSlotOption2.Split(',');
        }

        if (!string.IsNullOrEmpty(starburstText))
        {
            _StarburstText = starburstText.Split(',');
        }

        if (!string.IsNullOrEmpty(starburstNum))
        {
            _StarburstNum = starburstNum.Split(',');
        }

        if (!string.IsNullOrEmpty(textures_for_inbox))
        {
            _TexturesForInbox = textures_for_inbox.Split(',');
        }

        // Get the RGB(A) values for this color
        if (!string.IsNullOrEmpty(bgColor))
        {
            float rFloat, gFloat, bFloat, aFloat;
            rFloat = gFloat = bFloat = aFloat = 1f;

            string[] colorArray = bgColor.Split(',');
            if (colorArray.Length == 3)
            {
                float.TryParse(colorArray[0], out rFloat);
                float.TryParse(colorArray[1], out gFloat);
                float.TryParse(colorArray[2], out bFloat);

                _Color = new Color(rFloat / 255f, gFloat / 255f, bFloat / 255f);
                _ColorProvided = true;
            }
            else if (colorArray.Length > 3)
            {
                float.TryParse(colorArray[0], out rFloat);
                float.TryParse(colorArray[1], out gFloat);
                float.TryParse(colorArray[2], out bFloat);
                float.TryParse(colorArray[3], out aFloat);

                _Color = new Color(rFloat / 255f, gFloat / 255f, bFloat / 255f, aFloat / 255f);
                _ColorProvided = true;
            }
        }

        // Localized even when empty, unlike EraAndStableData, which skips empty keys.
        _Title = LORNETIALocalization.Get(_Title);
        _Description = LORNETIALocalization.Get(_Description);

        // Time to get the dates
        string dateString = TFUtils.LoadString(dict, "StartDate", string.Empty);
        if (!string.IsNullOrEmpty(dateString))
        {
            // Unlike EraAndStableData, the kind is not set to UTC here. DateTime subtraction in
            // IsActive ignores Kind and compares the raw ticks.
            _StartDate = DateTime.Parse(dateString, CultureInfo.InvariantCulture);
        }
        dateString = TFUtils.LoadString(dict, "EndDate", string.Empty);
        if (!string.IsNullOrEmpty(dateString))
        {
            _EndDate = DateTime.Parse(dateString, CultureInfo.InvariantCulture);
        }

        PrizeSlotOption1 = ParsePrizeSlotOption(_PrizeSlotOption1);
        PrizeSlotOption2 = ParsePrizeSlotOption(_PrizeSlotOption2);
    }

    /// <summary>
    /// Each name goes through CreateRewardEntry, and null results are dropped. Null input gives an
    /// empty array.
    /// </summary>
    private RewardEntry[] ParsePrizeSlotOption(string[] prizeSlotOption)
    {
        var rewardEntries = new List<RewardEntry>();

        if (prizeSlotOption != null)
        {
            foreach (string prize in prizeSlotOption)
            {
                var rewardEntry = CreateRewardEntry(prize);
                if (rewardEntry != null)
                {
                    rewardEntries.Add(rewardEntry);
                }
            }
        }

        return rewardEntries.ToArray();
    }	

    public bool IsActive()
    {
        DateTime now = TFUtils.ServerTimeUtc;

        // A missing bound counts as 0, which passes the >= 0 test, and both ends are inclusive.
        // For example, a start date of yesterday with no end is active, while a start date of
        // tomorrow makes timeFromStart negative and the event inactive.
        long timeFromStart = _StartDate == null ? 0 : (now - (DateTime)_StartDate).Ticks;
        long timeToEnd = _EndDate == null ? 0 : ((DateTime)_EndDate - now).Ticks;

        return timeFromStart >= 0 && timeToEnd >= 0;
    }
    #endregion

    #region Private Members

    private string _Title = null;
    private string _Description = null;
    private string _Prefab = null;
    private string _MiniPrefab = null;
    private string _LinkUri = null;
    private string _LogoTexture = null;
    private Color _Color = Color.white;
    private bool _ColorProvided = false;
    private int _Priority = 9999;

    private DateTime? _StartDate = null;
    private DateTime? _EndDate = null;

    private string[] _Logos = null;
    private string[] _Textures = null;
    private string[] _PrizeSlotOption1;
    private string[] _PrizeSlotOption2;
    private string[] _StarburstText;
    private string[] _StarburstNum;
    private string[] _TexturesForInbox;
    private string[] _ExtraImages;

    #endregion
}
