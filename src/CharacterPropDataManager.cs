/*
 * Loads the character prop table and finds the props to show for a strike or an ability. Each
 * lookup tries an exact character match before falling back to broader rows. It then rewrites each
 * returned row's Prefab with an optional background suffix, keeping the original name in
 * basePrefabs so suffixes never stack.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MisaFen;

public class CharacterPropDataManager : DataManager<CharacterPropDataManager, CharacterPropData>
{
	private readonly Dictionary<CharacterPropData, string> basePrefabs = new Dictionary<CharacterPropData, string>();
	protected override string BuildFilePath()
	{
		if (Singleton<UIManager>.Instance.Prop_V2)
		{
			return Path.Combine("Blueprints", "db_CharacterPropV2.json");
		}
		return Path.Combine("Blueprints", "db_CharacterProp.json");
	}

	/// <summary>
	/// Types other than Ability and Strike return an empty list. Ability lookups fall back to rows
	/// with an empty Character_SS_ID, while Strike lookups fall back to rows for any character with
	/// the same tier and variation. info.ability must be non-null for Ability lookups.
	/// </summary>
	public List<CharacterPropData> GetProps(CharacterPropInfo info, string Character_SS_ID = null, string BGroundname = null)
	{
		List<CharacterPropData> propData = new List<CharacterPropData>();
		if (info.type == PropTargetType.Ability)
		{
			propData = this.GetDatabase().FindAll((CharacterPropData m) => m.PropTargetType == PropTargetType.Ability && m.PropTargetName == info.ability.AnimTrigger && m.Character_SS_ID == Character_SS_ID);
			if (propData.Count == 0)
			{
				propData = this.GetDatabase().FindAll((CharacterPropData m) => m.PropTargetType == PropTargetType.Ability && m.PropTargetName == info.ability.AnimTrigger && m.Character_SS_ID == string.Empty);
			}
		}
		else if (info.type == PropTargetType.Strike)
		{
			propData = this.GetDatabase().FindAll((CharacterPropData m) => m.PropTargetType == info.type && m.StrikeTier == info.tier && m.Variation == info.var && m.Character_SS_ID == Character_SS_ID);
			if (propData.Count == 0)
			{
				propData = this.GetDatabase().FindAll((CharacterPropData m) => m.PropTargetType == info.type && m.StrikeTier == info.tier && m.Variation == info.var);
			}
		}
		foreach (CharacterPropData m2 in propData)
		{
			string basePrefab;
			if (!this.basePrefabs.TryGetValue(m2, out basePrefab))
			{
				basePrefab = m2.Prefab;
				this.basePrefabs[m2] = basePrefab;
			}
			m2.Prefab = basePrefab;
			// Example: base Prop_Sword with Beach becomes Prop_Sword_Beach, and a later call with
			// a null background restores Prop_Sword.
			if (basePrefab.Contains("Prop_") && BGroundname != null)
			{
				if (!basePrefab.Contains(BGroundname))
				{
					// Changes the shared database entry itself, but always starting from its
					// original prefab name, so only the current suffix is applied.
					m2.Prefab = basePrefab + "_" + BGroundname;
				}
			}
		}
		return propData;
	}

	public void UnloadAllCharacterPropAssetBundles()
	{
		if (LORNETIASingleton<LORNETIAResourceManager>.Instance.IsUsingAssetBundles())
		{
			foreach (CharacterPropData characterPropData in this.DatabaseArray)
			{
				characterPropData.UnloadODBAssetBundle();
			}
		}
	}
}
