/*
 * Holds one superstar group's data, read from a key/value dictionary by Populate, along with a
 * list of wrestlers indexed by rarity. Populate fills the private fields and, when UIManager's
 * DevSkin_Active flag is set, fills SkinVisuals with the default visual and each skin's visual.
 * While that flag is on, the prefab, portrait, intro animator and FX getters read from
 * DefaultSkinData instead of the fields, and Populate leaves those fields unset. Populate must run
 * before the rarity accessors, because it creates the rarity list. The bundle-name helpers pass
 * StrikePackageName, IntroWrestlerAnimator or WrestlerGroup to WPAssetBundleDownloader.
 */
using MisaFen;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Represents a set of wrestlers of different rarity.
/// </summary>
public class SSGroupData : LoadableData
{
    private string _Name;
    private string _Title;
    private string _Prefab;
    private string _EntrancePrefab;
    private string _PortraitTexture;
    private string _PortraitTextureBig;
    private String _WrestlerGroup;
    private string _IntroP1Trigger;
    private string _IntroP2Trigger;
    private string _Bio;
    private string _IntroProp;
    private string _IntroWrestlerAnimator;
    private string _IntroFX;
    private int _CollectionID;
    private string _SuperstarStyle;
    private bool _CanBeTrainer;
    private PortraitState _InventoryPortraitState;
    private string _RosterBG;

    /// <summary>
    /// Stays Medium when the "b0" key is absent.
    /// </summary>
    private BodyGroup _BodyGroup = BodyGroup.Medium;
    /// <summary>
    /// Only replaced when the "b4" key is present.
    /// </summary>
    private float _SizeScale = 1f; // Default value

	/// <summary>
	/// Grey is the enum's zero value, so a group whose "c4" key is absent or unrecognised reports
	/// Grey.
	/// </summary>
	public enum PortraitState
	{
        Grey,
        Unknown,
        Excluded
    }

    public enum Style
    {
        Focused,
        Chaotic,
        Aggressive,
        Defensive,
        None
    }

    /// <summary>
    /// A cached dictionary containing previously loaded ODB AssetBundles.
    /// </summary>
    public Dictionary<ODBPackageType, AssetBundle> CachedODB = new Dictionary<ODBPackageType, AssetBundle>();

    /// <summary>
    /// Contains the available visuals for skins within this superstar group.
    /// By default, it is an empty object, however, it is populated in code at runtime
    /// when the UIManager.DevSkin_Active flag is set.
    /// </summary>
    public List<SkinVisualData> SkinVisuals = new List<SkinVisualData>();

	/// <summary>
	/// Fields stay at their defaults until Populate runs.
	/// </summary>
	public SSGroupData()
	{
	}

    public string Name
    {
        get { return this._Name; }
    }

    public string Title
    {
        get { return this._Title; }
    }

    public SkinVisualData DefaultSkinData
    {
        get
        {
            // Returns the first visual whose ID equals DefaultSkinVisualID, skipping null entries,
            // or null when none matches.
            return SkinVisuals.Find(m => m != null && m.ID == DefaultSkinVisualID);
        }
    }

    public string Prefab
    {
        get
        {
            // In dev-skin mode Populate never sets _Prefab, so the value comes from the default
            // skin visual.
            if (UIManager.Instance.DevSkin_Active)
            {
                return DefaultSkinData.Prefab;
            }
            return this._Prefab;
        }
    }

    public string EntrancePrefab
    {
        get
        {
            if (UIManager.Instance.DevSkin_Active)
            {
                return DefaultSkinData.EntrancePrefab;
            }
            return _EntrancePrefab;
        }
    }

    public String PortraitTexture
    {
        get
        {
            // This getter alone checks for a missing default visual and falls back to the field in
            // that case.
            if (UIManager.Instance.DevSkin_Active && DefaultSkinData != null)
            {
                return DefaultSkinData.PortraitTexture;
            }
            return this._PortraitTexture;
        }
    }

    public String PortraitTextureBig
    {
        get
        {
            if (UIManager.Instance.DevSkin_Active)
            {
                return DefaultSkinData.PortraitTextureBig;
            }
            return this._PortraitTextureBig;
        }
    }

    public BodyGroup BodyGroup
    {
        get { return this._BodyGroup; }
    }

    public string WrestlerGroup
    {
        get { return this._WrestlerGroup; }
    }

    public string IntroP1Trigger
    {
        get { return this._IntroP1Trigger; }
    }

    public string IntroP2Trigger
    {
        get { return this._IntroP2Trigger; }
    }

    public float SizeScale
    {
        get { return this._SizeScale; }
    }

	public String Bio
    {
        get { return this._Bio; }
    }

    public String IntroProp
    {
        get { return this._IntroProp; }
    }

    public String IntroWrestlerAnimator
    {
        get
        {
            if (UIManager.Instance.DevSkin_Active)
            {
                return DefaultSkinData.IntroWrestlerAnimator;
            }
            return this._IntroWrestlerAnimator;
        }
    }

    public String IntroFX
    {
        get
        {
            if (UIManager.Instance.DevSkin_Active)
            {
                return DefaultSkinData.IntroFX;
            }
            return this._IntroFX;
        }
    }

    public PortraitState InventoryPortraitState
    {
        get { return this._InventoryPortraitState; }
    }

    public int CollectionID
    {
        get { return this._CollectionID; }
    }

    public string SuperstarStyle
    {
        get { return this._SuperstarStyle; }
    }

    public bool CanBeTrainer
    {
        get { return this._CanBeTrainer; }
    }

    public AssetBundle characterAssetBundle
    {
        get; set;
    }

    public String RosterBG
    {
        get { return this._RosterBG; }
    }

    public string dialogueVictory { get; private set; }
    public string dialogueIntro { get; private set; }
    public string DefaultSkinVisualID { get; private set; }

	public string SkinBoostGroupID { get; private set; }

    public CharacterType CharacterType { get; private set; }

    /// <summary>
    /// The strike package name used to fetch strike AssetBundles.
    /// </summary>
    public string StrikePackageName { get; private set; }
    /// <summary>
    /// Replaces the value loaded from the "d3" key, which changes the strike bundle name built by
    /// GetStrikeAssetBundleName.
    /// </summary>
    public void DebugSetStrikePackageName(string name)
    {
        StrikePackageName = name;
    }

	public int BaseRarity { get; private set; }

	/// <summary>
	/// For example, when the "d4" key is absent BaseRarity is 0, GetWrestlerByRarity computes index
	/// -1, and this returns null.
	/// </summary>
	public WrestlerData BaseWrestler
	{
		get
		{
			return GetWrestlerByRarity(BaseRarity);
		}
	}

	/// <summary>
	/// Slot i holds the wrestler of rarity i + 1, and slots may be null. The list is created fresh
	/// in Populate.
	/// </summary>
	List<WrestlerData> WrestlersByRarity;

	/// <summary>
	/// Rarity is 1-based. Out-of-range rarities return null instead of throwing: with 3 entries,
	/// rarity 4 gives index 3 and returns null.
	/// </summary>
	public WrestlerData GetWrestlerByRarity(int rarity)
	{
        int idx = rarity - 1;
		return idx < 0 || idx >= WrestlersByRarity.Count ? null : WrestlersByRarity[idx];
	}

	/// <summary>
	/// Rarities below 1 are ignored. The list grows to fit: with Count 1, rarity 4 adds nulls at
	/// indices 1 and 2, then the wrestler at index 3.
	/// </summary>
	public void SetWrestlerByRarity(int rarity, WrestlerData wrestler)
	{
        int idx = rarity - 1;
        if (idx < 0)
        {
            return;
        }

        if (idx < WrestlersByRarity.Count)
        {
            WrestlersByRarity[idx] = wrestler;
        }
        else
        {
            while (WrestlersByRarity.Count < idx)
            {
                WrestlersByRarity.Add(null);
            }
            WrestlersByRarity.Add(wrestler);
        }
	}

    public override void Populate(Dictionary<string, object> dict)
    {
		// Recreated on each call, so earlier rarity assignments are discarded.
		WrestlersByRarity = new List<WrestlerData>();
                // Read once, so every skin-sourced key below sees the same mode during this call.
                bool isDevSkinActive = UIManager.HasInstance && UIManager.Instance.DevSkin_Active;
        foreach (KeyValuePair<string, object> keyValuePair in dict)
        {
            switch (keyValuePair.Key)
            {
                case "ID":
                    ID = (string)keyValuePair.Value;
                    break;
                case "a0":
                    _Name = (string)keyValuePair.Value;
                    break;
                case "a1":
                    _Title = (string)keyValuePair.Value;
                    break;
                case "b1":
                    _WrestlerGroup = (string)keyValuePair.Value;
                    break;
                case "b0":
                    // The parse ignores case, but a value that names no BodyGroup member makes
                    // Enum.Parse throw.
                    _BodyGroup = (BodyGroup)Enum.Parse(typeof(BodyGroup), (string)keyValuePair.Value, true);
                    break;
                case "b4":
                    _SizeScale = TFUtils.GetFloatValue((string)keyValuePair.Value, 0.0f);
                    break;
                case "b2":
                    _IntroP1Trigger = (string)keyValuePair.Value;
                    break;
                case "b3":
                    _IntroP2Trigger = (string)keyValuePair.Value;
                    break;
                case "b5":
                    _Bio = (string)keyValuePair.Value;
                    break;
                // The keys "a3", "a4", "a5", "b6", "c0" and "c2" are skipped in dev-skin mode.
                case "a3":
                    if (!isDevSkinActive) // these variables come from the skin
                    {
                        _Prefab = (string)keyValuePair.Value;
                    }
                    break;
                case "a4":
                    if (!isDevSkinActive)
                    {
                        _PortraitTexture = GetPortraitTextureResourceName((string)keyValuePair.Value);
                    }
                    break;
                case "a5":
                    if (!isDevSkinActive)
                    {
                        // For example, "Boss" is stored as "UI/WrestlersPortraitBig/Boss".
                        _PortraitTextureBig = GetPortraitBigTextureResourceName((string)keyValuePair.Value);
                    }
                    break;
                case "b6":
                    if (!isDevSkinActive)
                    {
                        _IntroProp = (string)keyValuePair.Value;
                    }
                    break;
                case "c0":
                    if (!isDevSkinActive)
                    {
                        _IntroWrestlerAnimator = (string)keyValuePair.Value;
                    }
                    break;
                case "c2":
                    if (!isDevSkinActive)
                    {
                        _IntroFX = (string)keyValuePair.Value;
                    }
                    break;
                case "c4":
                    // Any other string leaves the state as it was, which is Grey on first load.
                    switch ((string)keyValuePair.Value)
                    {
                        case "Grey":
                            _InventoryPortraitState = PortraitState.Grey;
                            break;
                        case "Unknown":
                            _InventoryPortraitState = PortraitState.Unknown;
                            break;
                        case "Excluded":
                            _InventoryPortraitState = PortraitState.Excluded;
                            break;
                    }
                    break;
                case "c5":
                    // Text that does not parse as an int becomes 0.
                    _CollectionID = GetIntValue((string)keyValuePair.Value);
                    break;
                case "c6":
                    _SuperstarStyle = (string)keyValuePair.Value;
                    break;
                case "c7":
                    // TryParse writes false into the field when the text is not "true" or "false".
                    Boolean.TryParse((string)keyValuePair.Value, out _CanBeTrainer);
                    break;
                case "c8":
                    _RosterBG = (string)keyValuePair.Value;
                    break;
                case "c9":                
                    // Dialogue text is localized once at load, so later reads return the localized
                    // string.
                    dialogueIntro = LORNETIALocalization.Get( (string)keyValuePair.Value );
                    break;
                case "d0":
                    dialogueVictory = LORNETIALocalization.Get((string)keyValuePair.Value);
                    break;
                case "d1":
                    DefaultSkinVisualID = (string)keyValuePair.Value;
                    break;
                case "d2":
                    SkinBoostGroupID = (string)keyValuePair.Value;
                    break;
                case "d3":
                    StrikePackageName = (string)keyValuePair.Value;
                    break;
                case "d4":
                    BaseRarity = GetIntValue((string)keyValuePair.Value);
                    break;
                case "a2":
                    // Only exact member names pass IsDefined, so other values leave CharacterType
                    // unchanged.
                    if (Enum.IsDefined(typeof(CharacterType), (string)keyValuePair.Value))
                    {
                        CharacterType = (CharacterType)Enum.Parse(typeof(CharacterType), (string)keyValuePair.Value);
                    }
                    break;
            }
        }


        if (UIManager.Instance.DevSkin_Active)
        {
            // The default visual is added first, then one visual per skin found for this group's
            // ID. DefaultSkinData and GetSkinVisualData search this list.
            SkinVisuals.Add(GetData<SkinVisualDataManager, SkinVisualData>(DefaultSkinVisualID));
            List<SkinData> skins = DataManager<SkinDataManager, SkinData>.Instance.FindAll(ID);
            foreach (var skin in skins)
            {
                SkinVisuals.Add(skin.SkinVisual);
            }
        }

        // Name and Title are kept as keys during the loop and replaced by localized text here.
        _Name = LORNETIALocalization.Get( _Name );
        _Title = LORNETIALocalization.Get( _Title );
    }

    /// <summary>
    /// Retrieve the name of the appropriate ODB AssetBundle given the package type.
    /// </summary>
    public string GetODBAssetBundleName(ODBPackageType type)
    {
        // Any package type other than STRIKE or ROSTER yields an empty string.
        if (type == ODBPackageType.STRIKE)
        {
            return GetStrikeAssetBundleName();
        }
        if (type == ODBPackageType.ROSTER)
        {
            return GetRosterAssetBundleName();
        }
        return string.Empty;
    }

    /// <summary>
    /// Used in ODB. Retrieve the name of the batch asset bundle for the Strike package.
    /// </summary>
    /// <returns></returns>
    public string GetStrikeAssetBundleName()
    {
        return WPAssetBundleDownloader.GetBundleNameByPackageType(ODBPackageType.STRIKE, this.StrikePackageName);
    }

    /// <summary>
    /// Used in ODB. Retrieve the name of the batch asset bundle for the Roster package.
    /// </summary>
    /// <returns></returns>
    public string GetRosterAssetBundleName()
    {
        // Uses the IntroWrestlerAnimator property, so in dev-skin mode the name comes from the
        // default skin visual.
        return WPAssetBundleDownloader.GetBundleNameByPackageType(ODBPackageType.ROSTER, this.IntroWrestlerAnimator);
    }

    public string GetCharacterAssetBundleName(SkinVisualData skinVisual)
    {
        // Takes the prefab from the given visual rather than from this group's Prefab, so each
        // skin can map to its own bundle.
        string prefabName = skinVisual.Prefab;
        // Also passes the result of KFFLODManager.IsLowEndDevice(), which lets the bundle name
        // differ on low-end devices.
        return WPAssetBundleDownloader.GetCharacterAssetBundleName(WrestlerGroup, prefabName, KFFLODManager.IsLowEndDevice());
    }

    // Helper function
    public int GetIntValue(string str)
    {
        // Returns 0 for null or unparsable text, so callers cannot tell 0 from a bad value.
        int result = 0;
        int.TryParse(str, out result);
        return result;
    }

    public static String GetPortraitTextureResourceName(String name)
    {
        // Returns the name unchanged, while the big portrait gets a folder prefix.
        return name;
    }

    public static String GetPortraitBigTextureResourceName(String name)
    {
        return "UI/WrestlersPortraitBig/" + name;
    }

    public SkinVisualData GetSkinVisualData(string visualId = "")
    {
        // An empty or null id means the default skin visual.
        if (string.IsNullOrEmpty(visualId))
        {
            visualId = DefaultSkinVisualID;
        }

        if (SkinVisuals == null)
        {
            return null;
        }
        // Returns null when no visual has that ID, for example outside dev-skin mode, where the
        // list stays empty.
        return SkinVisuals.Find(m => m != null && m.ID == visualId);
    }

    public void UnloadSinglePackageAssetBundle()
    {
    }
}
