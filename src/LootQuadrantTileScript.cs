/*
 * Fills one tile of a gacha featured item with a single feature, such as HP, a move, a trainer
 * skill, talent, gem, class, era or a logo-based feature. Populate hides every panel in ObjList
 * and pulls the wrestler from the item's poster, if it has one. It then tints the class-colored
 * sprites and labels from the wrestler's first innate card and writes the text and icons for the
 * feature's type. Last, it shows the ObjList panel at the position equal to the feature type's
 * integer value. GetEra scans the wrestler's stables, and GetClass works the same way.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LootQuadrantTileScript : MonoBehaviour
{
	[SerializeField]
	private GameObject[] ObjList;

	[SerializeField]
	private Image[] ClassColoredSpriteList;

	[SerializeField]
	private LORNETIATextMeshProUGUI[] ClassColoredLabelList;

	[SerializeField]
	private LORNETIATextMeshProUGUI TitleText;

	[SerializeField]
	private LORNETIATextMeshProUGUI DescText;

	[SerializeField]
	private LORNETIATextMeshProUGUI HPText;

	[SerializeField]
	private LORNETIATextMeshProUGUI ClassEraText;

	[SerializeField]
	private LORNETIATextMeshProUGUI GemText;

	[SerializeField]
	private LORNETIATextMeshProUGUI TalentText;

	[SerializeField]
	private LORNETIATextMeshProUGUI TalentScoreText;

	[SerializeField]
	private LORNETIATextMeshProUGUI ClassNameText;

	[SerializeField]
	private LORNETIATextMeshProUGUI SubClassNameText;

	[SerializeField]
	private Image GemIcon;

	[SerializeField]
	private Image ClassEraIcon;

	private void Start()
	{
	}

	public void RefreshOverlay()
	{
	}

	/// <summary>
	/// Builds a WrestlerItem to reach the form's stables and returns the first stable whose ID
	/// starts with "Era" and resolves in the era and stable data, or null when none does.
	/// </summary>
	private EraAndStableData GetEra(WrestlerData _wd)
	{
		WrestlerItem wrestlerItem = new WrestlerItem(_wd, 0);
		foreach (EraAndStableData stable in wrestlerItem.Form.Stables)
		{
			if (Regex.IsMatch(stable.ID, "^Era"))
			{
				EraAndStableData eraData = DataManager<EraAndStableDataManager, EraAndStableData>.Instance.GetData(stable.ID, true);
				if (eraData != null)
				{
					return eraData;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Same scan as GetEra, but for stable IDs starting with "Color".
	/// </summary>
	private EraAndStableData GetClass(WrestlerData _wd)
	{
		WrestlerItem wrestlerItem = new WrestlerItem(_wd, 0);
		foreach (EraAndStableData stable in wrestlerItem.Form.Stables)
		{
			if (Regex.IsMatch(stable.ID, "^Color"))
			{
				EraAndStableData classData = DataManager<EraAndStableDataManager, EraAndStableData>.Instance.GetData(stable.ID, true);
				if (classData != null)
				{
					return classData;
				}
			}
		}
		return null;
	}

	public void Populate(GachaFeaturedItem _featured_item, int _feature_index)
	{
		// Every panel starts hidden, so an out-of-range index or an early return leaves the tile
		// blank.
		for (int i = 0; i < ObjList.Length; i++)
		{
			if (ObjList[i] != null)
			{
				ObjList[i].SetActive(value: false);
			}
		}
		if (_feature_index < _featured_item.feature_list.Length)
		{
			GachaFeaturedFeature gachaFeaturedFeature = _featured_item.feature_list[_feature_index];
			WrestlerData wrestlerData = null;
			// Without a poster the wrestler stays null, and every branch below then skips its
			// wrestler-dependent text.
			if (_featured_item.item.Poster != null)
			{
				wrestlerData = _featured_item.item.Poster.WrestlerToRecruit;
			}
			for (int j = 0; j < ClassColoredSpriteList.Length; j++)
			{
				if (ClassColoredSpriteList[j] != null && wrestlerData != null)
				{
					// The tint needs at least one innate card on the wrestler.
					ClassColoredSpriteList[j].color = wrestlerData.InnateCards[0].GetGemColor();
				}
			}
			for (int k = 0; k < ClassColoredLabelList.Length; k++)
			{
				if (ClassColoredLabelList[k] != null && wrestlerData != null)
				{
					ClassColoredLabelList[k].color = wrestlerData.InnateCards[0].GetGemColorForText();
				}
			}
			// Both class name labels are cleared on every call, so only the CLASS branch leaves
			// them filled.
			if (ClassNameText != null)
			{
				ClassNameText.text = string.Empty;
			}
			if (SubClassNameText != null)
			{
				SubClassNameText.text = string.Empty;
			}
			switch (gachaFeaturedFeature.type)
			{
			case FeatureType.HP:
				DescText.text = string.Empty;
				if (wrestlerData != null)
				{
					HPText.text = wrestlerData.MaxHP.ToString();
				}
				break;
			case FeatureType.MOVE:
			{
				TitleText.text = string.Empty;
				DescText.text = string.Empty;
				if (wrestlerData == null)
				{
					break;
				}
				AbilityData abilityData = null;
				if (gachaFeaturedFeature.move_index < wrestlerData.InnateCards.Count)
				{
					abilityData = wrestlerData.InnateCards[gachaFeaturedFeature.move_index];
				}
				// A move index past the wrestler's innate cards returns before the panel is
				// activated, so the tile stays hidden.
				if (abilityData == null)
				{
					return;
				}
				AbilityItem abilityItem = new AbilityItem(abilityData, ispassive: false);
				if (abilityItem != null)
				{
					TitleText.text = LORNETIALocalization.Get(abilityItem.Form.Name);
					DescText.text = LORNETIALocalization.Get(abilityItem.GetParsedDescription());
				}
				break;
			}
			case FeatureType.TRAINER_SKILL:
				TitleText.text = string.Empty;
				DescText.text = string.Empty;
				if (wrestlerData != null)
				{
					List<BuffData> activeBuffsAsTrainer = DataManager<TrainerDataManager, TrainerData>.Instance.GetActiveBuffsAsTrainer(wrestlerData.GroupID, gachaFeaturedFeature.trainer_talent, true);
					// Narrows the talent's active buffs to user-trainer ones, and only the first
					// remaining buff's description is shown.
					activeBuffsAsTrainer = DataManager<TrainerDataManager, TrainerData>.Instance.GetFilteredBuff(activeBuffsAsTrainer.ToArray(), TrainerData.TrainerType.User);
					if (activeBuffsAsTrainer != null && activeBuffsAsTrainer.Count > 0)
					{
						TitleText.text = LORNETIALocalization.Get("!!TRAINER_SKILL");
						DescText.text = activeBuffsAsTrainer[0].Desc;
					}
				}
				break;
			case FeatureType.TALENT:
				if (wrestlerData != null)
				{
					WrestlerItem talentWrestlerItem = new WrestlerItem(wrestlerData, 0);
					// The talent score is whatever MaxOutWrestler returns for a fresh WrestlerItem
					// at level argument 0.
					int talentScore = talentWrestlerItem.MaxOutWrestler();
					TalentScoreText.text = talentScore.ToString();
				}
				break;
			case FeatureType.GEM:
				if (wrestlerData != null && GemIcon != null)
				{
					// The gem icon and the value come from the same stats type, so the picture
					// matches the number shown.
					GemIcon.sprite = Singleton<SharedSpritesHolder>.Instance.GetGemSprite(gachaFeaturedFeature.stats_type);
				}
				if (wrestlerData != null)
				{
					wrestlerData.GetMaxStatForGemType(gachaFeaturedFeature.stats_type);
					GemText.text = wrestlerData.GetMaxStatForGemType(gachaFeaturedFeature.stats_type).ToString();
				}
				break;
			case FeatureType.CLASS:
				if (wrestlerData != null)
				{
					ClassEraText.text = LORNETIALocalization.Get("!!SORT_GEM_FOCUS").ToUpper();
					WrestlerItem classWrestlerItem = new WrestlerItem(wrestlerData, 0);
					if (classWrestlerItem != null)
					{
						string superstarStyle = classWrestlerItem.Form.SSGroup.SuperstarStyle;
						// The class icon is picked by the wrestler's main gem type, and the name
						// color comes from the first innate card.
						ClassEraIcon.sprite = Singleton<SharedSpritesHolder>.Instance.GetClassIcon(classWrestlerItem.GetMainGemType(), false);
						if (ClassNameText != null)
						{
							ClassNameText.text = classWrestlerItem.GetClassName().ToUpper();
							ClassNameText.color = classWrestlerItem.InnateCards[0].Form.GetGemColorForText();
						}
						if (SubClassNameText != null)
						{
							SubClassNameText.text = classWrestlerItem.GetSubclassName().ToUpper();
						}
					}
				}
				break;
			case FeatureType.ERA:
				if (wrestlerData != null)
				{
					EraAndStableData era = GetEra(wrestlerData);
					if (era != null)
					{
						ClassEraIcon.sprite = (Sprite)LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(era.LogoTexture, typeof(Sprite));
						// If the resource load gives no sprite, the icon is handed to the era
						// manager to be filled from the era's data instead.
						if (ClassEraIcon.sprite == null)
						{
							DataManager<EraAndStableDataManager, EraAndStableData>.Instance.LoadEraIconFromODL(era, ClassEraIcon);
						}
						ClassEraText.text = LORNETIALocalization.Get("!!SORT_ERA").ToUpper();
					}
				}
				break;
			case FeatureType.SS_LINK:
				if (wrestlerData != null)
				{
					ClassEraText.text = string.Empty;
					// SS_LINK and LT_BOOST take their logo from the feature, not from a stable,
					// with the same resource-then-fallback loading as ERA.
					if (!string.IsNullOrEmpty(gachaFeaturedFeature.logo_texture))
					{
						ClassEraIcon.sprite = (Sprite)LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(gachaFeaturedFeature.logo_texture, typeof(Sprite));
						if (ClassEraIcon.sprite == null)
						{
							DataManager<EraAndStableDataManager, EraAndStableData>.Instance.LoadEraIconFromODL(gachaFeaturedFeature, ClassEraIcon);
						}
						ClassEraText.text = LORNETIALocalization.Get("!!GACHA_FEATURE_SS_LINK");
					}
					else
					{
						// With no logo name the icon object is switched off, and Populate never
						// switches it back on.
						ClassEraIcon.gameObject.SetActive(value: false);
					}
				}
				break;
			case FeatureType.LT_BOOST:
				if (wrestlerData != null)
				{
					ClassEraText.text = string.Empty;
					if (!string.IsNullOrEmpty(gachaFeaturedFeature.logo_texture))
					{
						ClassEraIcon.sprite = (Sprite)LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(gachaFeaturedFeature.logo_texture, typeof(Sprite));
						if (ClassEraIcon.sprite == null)
						{
							DataManager<EraAndStableDataManager, EraAndStableData>.Instance.LoadEraIconFromODL(gachaFeaturedFeature, ClassEraIcon);
						}
						ClassEraText.text = LORNETIALocalization.Get("!!GACHA_FEATURE_LT_BOOST");
					}
					else
					{
						ClassEraIcon.gameObject.SetActive(value: false);
					}
				}
				break;
			}
			// ObjList must be ordered by FeatureType value, because the enum's integer picks the
			// panel, and a short array or empty slot just shows nothing.
			int featureTypeIndex = (int)gachaFeaturedFeature.type;
			if (ObjList.Length > featureTypeIndex && ObjList[(int)gachaFeaturedFeature.type] != null)
			{
				ObjList[(int)gachaFeaturedFeature.type].SetActive(value: true);
			}
		}
	}
}
