/*
 * Holds one row of the character prop table and the asset bundles for its prefab. Populate fills
 * the settings from a loaded dictionary, turning the Rotation and Position strings into vectors
 * through GetVector and Y flags into booleans. CharacterPropDataManager selects rows by target
 * type, tier, variation or ability trigger, and may rewrite Prefab, which decides the bundle name.
 * LoadODBAssetBundleCoroutine loads the texture variant and then the main bundle, makes later
 * callers wait while a load is running, and keeps the main bundle cached until
 * UnloadODBAssetBundle releases it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using MisaFen;
using UnityEngine;

/// <summary>
/// Lookup key passed to CharacterPropDataManager.GetProps. For Ability targets only ability is
/// matched, through its AnimTrigger against PropTargetName. For Strike targets tier and var are
/// matched against StrikeTier and Variation.
/// </summary>
public class CharacterPropInfo
{
	public CharacterPropInfo(PropTargetType _type, PlayerType _player, int _tier, int _var, AbilityData _ability)
	{
		this.player = _player;
		this.type = _type;
		this.tier = _tier;
		this.var = _var;
		this.ability = _ability;
	}

	public PropTargetType type;

	public PlayerType player;

	public int tier;

	public int var;

	public AbilityData ability;
}

public class CharacterPropData : LoadableData
{
	public string PropTargetName { get; private set; }

	public string ClipEventString { get; private set; }

	public string Character_SS_ID { get; private set; }

	public string PlayerToAttachProp { get; private set; }

	public int StrikeTier { get; private set; }

	public int Variation { get; private set; }

	public PropTargetType PropTargetType { get; private set; }

	public string Prefab { get; set; }

	public bool NeedTrigger { get; private set; }

	public string BoneToAttach { get; private set; }

	public Vector3 Rotation { get; private set; }

	public string MeshToHide { get; private set; }

	public bool PreTurnedOn { get; private set; }

	public Vector3 Position { get; private set; }

	/// <summary>
	/// Reads each column with a default for missing keys. ClipEventString is read only when the
	/// UIManager's Prop_V2 flag is set, and otherwise stays null. PropTargetType is parsed by name
	/// and defaults to None; Enum.Parse throws on a name that is not in the enum.
	/// </summary>
	public override void Populate(Dictionary<string, object> dict)
	{
		this.ID = MisaFen.TFUtils.LoadString(dict, "ID", string.Empty);
		if (Singleton<UIManager>.Instance.Prop_V2)
		{
			this.ClipEventString = MisaFen.TFUtils.LoadString(dict, "ClipEventString", string.Empty);
		}
		this.PropTargetName = MisaFen.TFUtils.LoadString(dict, "PropTargetName", string.Empty);
		string text = MisaFen.TFUtils.LoadString(dict, "Player", "A");
		this.PlayerToAttachProp = text;
		this.StrikeTier = MisaFen.TFUtils.LoadInt(dict, "StrikeTier", 0);
		this.Variation = MisaFen.TFUtils.LoadInt(dict, "Variation", 0);
		text = MisaFen.TFUtils.LoadString(dict, "PropTargetType", "None");
		this.PropTargetType = (PropTargetType)Enum.Parse(typeof(PropTargetType), text);
		this.Prefab = MisaFen.TFUtils.LoadString(dict, "Prefab", string.Empty);
		// Character_SS_ID defaults to an empty string, and GetProps treats an empty value as a
		// prop shared by all characters when its exact ability lookup finds nothing.
		text = MisaFen.TFUtils.LoadString(dict, "Character_SS_ID", string.Empty);
		string character_SS_ID;
		if (text != null)
		{
			character_SS_ID = text;
			this.Character_SS_ID = character_SS_ID;
		}
		else
		{
			character_SS_ID = null;
			this.Character_SS_ID = character_SS_ID;
		}
		this.Character_SS_ID = character_SS_ID;
		// Only the exact text Y turns the flag on; y, Yes or an empty value all give false.
		text = MisaFen.TFUtils.LoadString(dict, "NeedTrigger", string.Empty);
		bool needTrigger;
		if (text == "Y")
		{
			needTrigger = true;
			this.NeedTrigger = needTrigger;
		}
		else
		{
			needTrigger = false;
			this.NeedTrigger = needTrigger;
		}
		this.NeedTrigger = needTrigger;
		this.BoneToAttach = MisaFen.TFUtils.LoadString(dict, "BoneToAttach", string.Empty);
		text = MisaFen.TFUtils.LoadString(dict, "Rotation", string.Empty);
		this.Rotation = this.GetVector(text);
		this.MeshToHide = MisaFen.TFUtils.LoadString(dict, "MeshToHide", string.Empty);
		text = MisaFen.TFUtils.LoadString(dict, "Position", string.Empty);
		this.Position = this.GetVector(text);
		// Same rule as NeedTrigger: only Y gives true.
		text = MisaFen.TFUtils.LoadString(dict, "PreTurnedOn", string.Empty);
		bool preTurnedOn;
		if (text == "Y")
		{
			needTrigger = true;
			this.PreTurnedOn = needTrigger;
			preTurnedOn = needTrigger;
		}
		else
		{
			needTrigger = false;
			this.PreTurnedOn = needTrigger;
			preTurnedOn = needTrigger;
		}
		this.PreTurnedOn = preTurnedOn;
	}

	/// <summary>
	/// Parses comma-separated x, y, z values with the invariant culture, so a dot is the decimal
	/// separator whatever the device locale. Empty text, or any count of parts other than three,
	/// gives Vector3.zero. For example "0,90,0" gives (0, 90, 0), while "1,2" gives zero. A part
	/// that is not a number makes float.Parse throw.
	/// </summary>
	private Vector3 GetVector(string str)
	{
		Vector3 retVector = Vector3.zero;
		if (!string.IsNullOrEmpty(str))
		{
			string[] vecStr = str.Split(new char[]
			{
				','
			});
			if (vecStr.Length == 3)
			{
				float x = float.Parse(vecStr[0], CultureInfo.InvariantCulture);
				float y = float.Parse(vecStr[1], CultureInfo.InvariantCulture);
				float z = float.Parse(vecStr[2], CultureInfo.InvariantCulture);
				retVector = new Vector3(x, y, z);
			}
		}
		return retVector;
	}

	public AssetBundle cachedBundle;

	public AssetBundle cachedTexBundle;

	/// <summary>
	/// True while a coroutine is loading this row's bundles, so a second caller yields each frame
	/// instead of starting the same load.
	/// </summary>
	private bool loadingODB;

	public Dictionary<ODBPackageType, AssetBundle> CachedODB = new Dictionary<ODBPackageType, AssetBundle>();

	/// <summary>
	/// Stores the loaded bundle into the shared parameter object so the coroutine can read it once
	/// the yield returns.
	/// </summary>
	private void LoadAssetBundleCallback(AssetBundle assetBundle, object param)
	{
		CharacterPropData.LoadAssetBundleCallbackParam loadAssetBundleCallbackParam = param as CharacterPropData.LoadAssetBundleCallbackParam;
		if (loadAssetBundleCallbackParam != null)
		{
			loadAssetBundleCallbackParam.assetBundle = assetBundle;
		}
	}

	public Coroutine LoadODBAssetBundleAsync(Action<AssetBundle, object> callback = null, object param = null)
	{
		return LORNETIASingleton<LORNETIAResourceManager>.Instance.StartCoroutine(this.LoadODBAssetBundleCoroutine(callback, param));
	}

	private IEnumerator LoadODBAssetBundleCoroutine(Action<AssetBundle, object> callback = null, object param = null)
	{
		string assetBundleName = string.Empty;
		if (this.cachedBundle == null)
		{
			// The name is built from Prefab at this point, so any background suffix set by
			// GetProps must already be in place before the load starts.
			assetBundleName = this.GetODBAssetBundleName();
			while (this.loadingODB)
			{
				yield return null;
			}
			this.loadingODB = true;
			AssetBundle cachedBundle = LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.GetAssetBundleByName(assetBundleName);
			if (cachedBundle != null)
			{
				this.cachedBundle = cachedBundle;
			}
			else
			{
				CharacterPropData.LoadAssetBundleCallbackParam loadAssetBundleCallbackParam = new CharacterPropData.LoadAssetBundleCallbackParam();
				bool useODB = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadSSFromODB();
				AssetBundleType assetBundleType = (!useODB) ? AssetBundleType.StreamingAssets : AssetBundleType.ODB;

				string texBundleName = WPAssetBundleDownloader.GetHiLoVariantAssetBundleName(assetBundleName);
				yield return LORNETIASingleton<LORNETIAResourceManager>.Instance.StartCoroutine(LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadAssetBundleCoroutine(false, texBundleName, new Action<AssetBundle, object>(this.LoadAssetBundleCallback), loadAssetBundleCallbackParam, true, false, assetBundleType, false));
				this.cachedTexBundle = loadAssetBundleCallbackParam.assetBundle;

				yield return LORNETIASingleton<LORNETIAResourceManager>.Instance.StartCoroutine(LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadAssetBundleCoroutine(false, assetBundleName, new Action<AssetBundle, object>(this.LoadAssetBundleCallback), loadAssetBundleCallbackParam, true, false, assetBundleType, false));
				this.cachedBundle = loadAssetBundleCallbackParam.assetBundle;
			}
			this.loadingODB = false;
		}
		if (callback != null)
		{
			callback(this.cachedBundle, param);
		}
		yield break;
	}

	/// <summary>
	/// The name depends on Prefab and on whether the device counts as low end, so the same row can
	/// map to different bundles on different devices.
	/// </summary>
	public string GetODBAssetBundleName()
	{
		return WPAssetBundleDownloader.GetBundleNameByPackageType(ODBPackageType.CHARACTER_PROP, this.Prefab, KFFLODManager.IsLowEndDevice());
	}

	/// <summary>
	/// Unity's implicit bool check treats a destroyed bundle as absent. Clearing the field makes
	/// the next load take the full path again.
	/// </summary>
	public void UnloadODBAssetBundle()
	{
		if (this.cachedBundle)
		{
			LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.UnloadAssetBundle(this.cachedBundle, false, false);
			this.cachedBundle = null;
		}
	}

	private class LoadAssetBundleCallbackParam
	{
		public AssetBundle assetBundle;
	}
}
