/*
 * Scene singleton that holds inspector-assigned sprites, colors and prefabs for UI and gem
 * visuals, plus lookups that map game enums to array slots. Most gem sprite lookups go through
 * GetGemTypeIndex, so those arrays follow the order Black, Red, Blue, Green, Yellow, Purple, Loot,
 * Rainbow. Several other arrays are indexed directly by an enum's integer value. Awake passes the
 * gem prefabs through the prefab manager before use. LoadMapRewardSpriteToImage either assigns a
 * local sprite or loads a named texture on demand, reporting through an optional callback.
 */
using UnityEngine;
using MisaFen;
using TMPro;
using System;

public class SharedSpritesHolder : Singleton<SharedSpritesHolder>
{
	
	public Sprite[] CardFrames;
	public Sprite NoTierContainerIcon;
	public Texture NoTierContainerPrefabTexture;
	
	public Sprite[] RarityFrames;
	public Sprite[] RarityBlades;
	public Sprite NoTierRarityStarSprite;
	public Sprite EmptyStarSprite;
	public Sprite[] RarityStarSprite;
	public Sprite[] RarityStarSpriteBig;
	public Sprite[] BlankRarityStarSprite;
	
	public Sprite MapRewardBadgeIcon;
	public Sprite[] GemIcons;
	public Sprite GoldLootIcon;
	
	public Color[] GemColors;
	public Color[] GemFXColors;
	public Color[] QuestStarColors;
	
	public Sprite[] GemSpritesBlank;
	public Sprite[] GemSpritesIcon;
	public Sprite[] GemSpritesHardcore;
	public Sprite[] GemSpritesFXMask;
	public Sprite[] GemSpritesOutline;
	public Sprite[] GemSpritesFill;

	public Sprite[] FactionMileStoneIcons;

	public PZGameGemModifierIcon gemModifierIconPrefab;
	public GameObject[] gemModifierInitiateFXPrefabs;
	public GameObject[] gemTypeIdleFXPrefabs;
	
	public GameObject LoadingIconPrefab;
	
	public Sprite[] WrestlerPortraits;
	public Sprite[] FactionMileStones;
	public Sprite IconMissionMenu;
	
	public Sprite[] SSEnhanceIcons;
	
	public Sprite[] RosterSectionIcons;
	
	public Sprite[] GearSlotStateIcons;
	
	public Sprite[] ClassIcons;
	public Sprite[] ClassIconsSmall;
	
	// {{{ Unity Functions

	override protected void Awake()
	{
		base.Awake();

		// Each prefab reference is replaced in place by the prefab manager's FixPrefab result, so
		// later getters return the fixed objects.
		gemModifierIconPrefab = LORNETIAPrefabManager.Instance.FixPrefab(gemModifierIconPrefab) as PZGameGemModifierIcon;
		for( int i = 0; i < gemModifierInitiateFXPrefabs.Length; i++ )
		{
			gemModifierInitiateFXPrefabs[i] = LORNETIAPrefabManager.Instance.FixPrefab(gemModifierInitiateFXPrefabs[i]) as GameObject;
		}
		for( int i = 0; i < gemTypeIdleFXPrefabs.Length; i++ )
		{
			gemTypeIdleFXPrefabs[i] = LORNETIAPrefabManager.Instance.FixPrefab(gemTypeIdleFXPrefabs[i]) as GameObject;
		}
	}
	
	// }}}
	// {{{ Get Functions

	public void LoadMapRewardSpriteToImage( UnityEngine.UI.Image image, RewardEntry entry, Action<string, Texture, object> loadTextureCallback = null, object loadTextureCallbackParam = null ) 
	{
		// A null image returns early without invoking the callback, so a caller waiting on it gets
		// no call.
		if(image == null)
		{
			return;
		}

		string texName = null;
		Sprite spriteSource = null;
		// Only badges use a local sprite. Posters and currencies resolve a texture name, and any
		// other item type leaves both sprite and name null.
		switch(entry.ItemRewarded.ItemType)
		{
			case InventoryItemType.Badge: 
				spriteSource = MapRewardBadgeIcon; 
				break;
			case InventoryItemType.Poster: 
				texName = entry.ItemRewarded.Poster.PosterTexture;
				break;
			case InventoryItemType.Currency: 
				texName = entry.ItemRewarded.Currency.IconTexture;
				break;
		}
		
		if(spriteSource != null)
		{ 
			image.sprite = spriteSource;
			image.gameObject.SetActive(true);
			image.enabled = true;
		}
		else if(!String.IsNullOrEmpty(texName)) 
		{
			// The callback and its parameter are passed to the resource manager's on-demand
			// texture load.
			LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(texName, image, null, loadTextureCallback, false, true, loadTextureCallbackParam);
		}
		else if( loadTextureCallback != null )
		{
			loadTextureCallback( null, null, loadTextureCallbackParam );
		}
	}
	
	/// <summary>
	/// Returns the shared no-tier icon for any entry.
	/// </summary>
	public Sprite GetTierContainerIconSprite(RewardEntry entry)
	{
		return NoTierContainerIcon;
	}
	
	public Texture GetBigContainerPrefabTexture(RewardEntry entry)
	{
		return NoTierContainerPrefabTexture;
	}


	// {{{ Gem Functions
	
	// Get Gem Sprite
	public Sprite GetGemSprite(GemType _gem)
	{
		return GemIcons[ Singleton<SharedSpritesHolder>.Instance.GetGemTypeIndex( _gem ) ];
	}
	
	public void SetClassGemSpriteODL( UnityEngine.UI.Image im, int n, string style = null )
	{
		string name = GetClassIconNameFromEra( n, style );

		if( String.IsNullOrEmpty( name ) )
		{
			return;
		}

		LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage( name, im );
   }

	/// <summary>
	/// Maps an era index to a color-named era, looks up its logo texture name, and appends an
	/// underscore plus the style's first character when a style is given. For example, n=1 with
	/// style "Small" gives the Color_Red logo name followed by "_S". Index 6, 7, anything above 5
	/// and negatives return empty, which SetClassGemSpriteODL treats as nothing to load.
	/// </summary>
	public string GetClassIconNameFromEra( int n, string style = null )
	{
		string name = String.Empty;
		string eraName = String.Empty;

		switch( n )
		{
			case 0:
			    eraName = "Color_Black";
			    break;
			case 1:
			    eraName = "Color_Red";
			    break;
			case 2:
			    eraName = "Color_Blue";
			    break;
			case 3:
			    eraName = "Color_Green";
			    break;
			case 4:
			    eraName = "Color_Yellow";
			    break;
			case 5:
			    eraName = "Color_Purple";
			    break;
			case 7:
			    // all eras
			default:
			    return String.Empty;
		}

		EraAndStableData era = EraAndStableDataManager.Instance.GetData( eraName );
		name = era.LogoTexture;

		if( !String.IsNullOrEmpty( style ) )
		{
			name = name + "_" + style[0];
		}

		return name;
	}
	
	// Get Gem Index
	public int GetGemTypeIndex(GemType _gem)
	{
		// IMPORTANT: NOW REORDERING TO BE SEQUENTIALY BY POINIT VALUE
		switch(_gem)
		{
			// Rainbow and any unlisted gem type both map to slot 7, so each gem sprite array read
			// through this index needs at least eight entries.
			case GemType.Black:
				return 0;
			case GemType.Red:
				return 1;
			case GemType.Blue:
				return 2;
			case GemType.Green:
				return 3;
			case GemType.Yellow:
				return 4;
			case GemType.Purple:
				return 5;
			case GemType.Loot:
				return 6;
			case GemType.Rainbow:
                return 7;
			default:
				return 7;
		}
	}

	public Sprite GetInventorySectionIcon( RosterInventorySection.sectionType sec )
	{
		return RosterSectionIcons[(int)sec];
	}
	
	// Get Gem Modifier Index
	public int GetGemModifierIndex(GemModifier modifier)
	{
		// Returns the modifier's position in Enum.GetValues, which lists values sorted by their
		// underlying number. An undeclared value gives -1, which makes the initiate-FX array
		// lookup throw.
		return System.Array.IndexOf( System.Enum.GetValues(typeof(GemModifier)), modifier );
	}	
	// }}}

	// }}}
	// {{{ Unity Functions
	
	void Start () 
	{
	}
		
	void Update () 
	{
	}
	
	// }}}
	// {{{ Get Functions
	
	// Gem Sprites
	public Sprite GetBlankGemSprite(GemType _gem)
	{
		return GemSpritesBlank[ Singleton<SharedSpritesHolder>.Instance.GetGemTypeIndex( _gem ) ];
	}
	
	public Sprite GetIconGemSprite(GemType _gem)
	{
		return GemSpritesIcon[ Singleton<SharedSpritesHolder>.Instance.GetGemTypeIndex( _gem ) ];
	}
	
	public Sprite GetGemOutlineIconSprite( GemType _gem )
	{
		return GemSpritesOutline[ Singleton<SharedSpritesHolder>.Instance.GetGemTypeIndex(_gem) ];
	}

	public Sprite GetGemFillIconSprite( GemType _gem )
	{
		return GemSpritesFill[ Singleton<SharedSpritesHolder>.Instance.GetGemTypeIndex(_gem) ];
	}
	

	public Sprite GetFactionMileStoneIconSprite( ChatEntryInfo.EType _type )
	{
		return FactionMileStoneIcons[(int)_type];
	}
	
    public Sprite GetHardcoreGemSprite(GemType _gem)
    {
        return null;
    }
	public Sprite GetGemFXMaskSprite(GemType _gem)
	{
		return GemSpritesFXMask[ Singleton<SharedSpritesHolder>.Instance.GetGemTypeIndex(_gem) ];
	}
		
	/// <summary>
	/// Returns the single fixed prefab for any modifier.
	/// </summary>
	public PZGameGemModifierIcon GetGemModifierIconPrefab( GemModifier gemModifier )
	{
		return gemModifierIconPrefab;
	}
	
	public GameObject GetGemModifierInitiateFXPrefab( GemModifier gemModifier )
	{
		return gemModifierInitiateFXPrefabs[ GetGemModifierIndex(gemModifier) ];
	}
	
	public GameObject GetGemModifierIdleFXPrefab( GemType gemType )
	{
		return gemTypeIdleFXPrefabs[ 0 ];
	}
	
	/// <summary>
	/// Always reads slot 0, or returns null when RarityBlades is empty.
	/// </summary>
	public Sprite GetWrestlerTileBradeSprite()
	{
		int RarityIndex = 0;
		if (RarityIndex < RarityBlades.Length)
		{
			return RarityBlades[RarityIndex];
		}
		
		return null;
	}
	
	/// <summary>
	/// Gets the sprite for the bg frame.
	/// </summary>
	/// <returns>The sprite for the bg frame.</returns>
	public Sprite GetWrestlerTileFrameSprite()
	{
		int RarityIndex = 0;
		if (RarityIndex < RarityFrames.Length)
		{
			return RarityFrames[RarityIndex];
		}
		
		return null;
	}
	
	/// <summary>
	/// An index at or past the array length returns null.
	/// </summary>
	public Sprite GetRarityStarSprite(int _index = 0)
	{
		int Index = _index;
		if (Index < RarityStarSprite.Length)
		{
			return RarityStarSprite[Index];
		}
		
		return null;
	}
	
	public Sprite GetBlankRarityStarSprite()
	{
		if (0 < BlankRarityStarSprite.Length)
		{
			return BlankRarityStarSprite[0];
		}
		
		return null;
	}
	
	/// <summary>
	/// Only the exact string "complete" picks QuestStarColors[0]; any other value, including the
	/// default empty string, picks slot 1.
	/// </summary>
	public Color GetQuestStarColor(string _type = "")
	{
		if (_type == "complete")
		{
			return QuestStarColors[0];
		}
		
		return QuestStarColors[1];
	}
	
	/// <summary>
	/// Uses its own index table rather than GetGemTypeIndex. Loot and Rainbow share GemColors[6],
	/// and an unlisted type returns white.
	/// </summary>
	public Color GetGemColor(GemType gemType)
	{
		Color _color = Color.white;
		switch (gemType)
		{
			case GemType.Black:
				_color = GemColors[0];
				break;
			case GemType.Red:
				_color = GemColors[1];
				break;
			case GemType.Blue:
				_color = GemColors[2];
				break;
			case GemType.Green:
				_color = GemColors[3];
				break;
			case GemType.Yellow:
				_color = GemColors[4];
				break;
			case GemType.Purple:
				_color = GemColors[5];
				break;
			case GemType.Loot:
				_color = GemColors[6];
				break;
			case GemType.Rainbow:
				_color = GemColors[6];
				break;
			default:
				break;
		}
		
		return _color;
	}
	
	public Color GetGemFXColor(GemType gemType)
	{
		// Indexes GemFXColors by the gem's position among GemType's sorted values; positions past
		// the end of the array fall back to white.
		int gemTypeIndex = Array.IndexOf(Enum.GetValues(typeof(GemType)), gemType);
		return GetGemFXColor(gemTypeIndex);
	}
		
	public Color GetGemFXColor(int _n)
	{
		if (_n < GemFXColors.Length)
		{
			return GemFXColors[_n];
		}
		
		return Color.white;
	}
	
	public Sprite GetWrestlerPortrait(WrestlerItem wrestler)
	{
		return GetWrestlerPortrait(wrestler.PortraitTexture);
	}
	
	public Sprite GetWrestlerPortrait(WrestlerData wrestler)
	{
		return GetWrestlerPortrait(wrestler.SSGroup.PortraitTexture);
	}
	
	public Sprite GetWrestlerPortrait(string textureName)
	{
		string srpiteName = textureName;
		
		// Matches on the sprite's asset name and skips null slots.
		Sprite Portrait = WrestlerPortraits.Find(m => m != null && m.name == srpiteName);

		return Portrait;
	}

	public Sprite GetFactionMileStoneSprite(string textureName)
	{
		string srpiteName = textureName;
		
		Sprite FactionMileStone = FactionMileStones.Find(m => m != null && m.name == srpiteName);

		return FactionMileStone;
	}
	
	
	public Sprite GetSSEnhanceTypeIcon( EnhanceInfo.InfoType _type )
	{
		return SSEnhanceIcons[(int)_type];
	}
	
	public void LoadArenaTexture(string arena_texture_name, Material mat)
	{
		string texture_resource_path = string.Empty;
		// Only an exact empty string falls back to "Arena_Default_D". The name is then prefixed
		// with "3D/Arena/" to form the resource path.
		if(arena_texture_name == string.Empty) arena_texture_name = "Arena_Default_D";
		texture_resource_path = "3D/Arena/" + arena_texture_name;
		
		if (texture_resource_path != string.Empty)
		{
			LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureResourceToRawImage(texture_resource_path, mat);
		}
		
	}//LoadArenaTexture
	
	
	public Sprite GetGearStateIcon( GearSlotState _state )
	{
		// Out-of-range states return null instead of indexing.
		if( (int)_state < GearSlotStateIcons.Length )
			return GearSlotStateIcons[(int)_state];

		return null;
	}


	public Sprite GetClassIcon( GemType gemType, bool isSmallVersion = true )
	{
		// Class icon slots follow the order Black, Blue, Green, Purple, Red, Yellow, which differs
		// from GetGemTypeIndex. Loot, Rainbow and any other type give null.
		switch( gemType )
		{
			case GemType.Black:
			    return (isSmallVersion ? ClassIconsSmall[0] : ClassIcons[0]);
			case GemType.Blue:
			    return (isSmallVersion ? ClassIconsSmall[1] : ClassIcons[1]);
			case GemType.Green:
			    return (isSmallVersion ? ClassIconsSmall[2] : ClassIcons[2]);
			case GemType.Purple:
			    return (isSmallVersion ? ClassIconsSmall[3] : ClassIcons[3]);
			case GemType.Red:
			    return (isSmallVersion ? ClassIconsSmall[4] : ClassIcons[4]);
			case GemType.Yellow:
			    return (isSmallVersion ? ClassIconsSmall[5] : ClassIcons[5]);
		}
		return null;
	}

	/// <summary>
	/// Returns the large class icon's sprite name, or an empty string when GetClassIcon gives null.
	/// </summary>
	public string GetTMPClassIconName( GemType gemType )
	{
		Sprite sprite = GetClassIcon( gemType, false );
			
		if( sprite != null )
			return sprite.name;
		
		return string.Empty;
	}

	// }}}
}
