/*
 * Turns reward descriptions into RewardEntry objects and wraps them in RewardRangeEntry for
 * display. The string constructor parses "id:amount", and Fill looks the id up in the badge,
 * poster, currency, skin and gacha-pool data managers, wrapping the first match as an
 * InventoryItem. RewardRangeEntry widens a min/max amount range through SetAmount and sorts by a
 * priority taken from the currency category or item kind. The display helpers use the name, icon
 * and count overrides first and fall back to the wrapped item.
 */
using UnityEngine;
using System;

/// <summary>
/// Reward range entry.
/// </summary>
public class RewardRangeEntry
{
	/// <summary>
	/// SetPriority reads Entry.ItemRewarded in every constructor, so Entry and its ItemRewarded
	/// must be non-null when the range entry is built.
	/// </summary>
	public RewardEntry Entry;
	public int min;
	public int max;
    public int priority;

    public RewardRangeEntry(RewardEntry _entry)
    {
        Entry = _entry;
        min = max = 1;
        SetPriority();
    }
    public RewardRangeEntry(RewardEntry _entry, int _amount)
	{
		Entry = _entry;
		min = max = _amount;
        SetPriority();

    }
	public RewardRangeEntry(RewardEntry _entry, int _min, int _max)
    {
        Entry = _entry;
        min = _min;
        max = _max;
        SetPriority();
    }
    /// <summary>
    /// Only widens the range and never shrinks it: with min = max = 5, SetAmount(3) gives min 3 and
    /// max 5, and SetAmount(4) changes nothing.
    /// </summary>
    public void SetAmount(int _amount)
	{
		if(_amount<min)
		{
			min = _amount;
		}

		if(_amount>max)
		{
			max = _amount;
		}

	}

    /// <summary>
    /// Currency is checked before poster and skin. Currency categories not listed here, and items
    /// that are none of these three, keep priority 0.
    /// </summary>
    public void SetPriority()
    {
        priority = 0;
        if (Entry.ItemRewarded.Currency != null)
        {
            switch (Entry.ItemRewarded.Currency.CurrencyCategory)
            {
                case CurrencyCategoryEnum.CharacterShard:
                    priority = 1;
                    break;
                case CurrencyCategoryEnum.FightCardToken:
                    priority = 8;
                    break;
                case CurrencyCategoryEnum.GachaToken:
                    priority = 2;
                    break;
                case CurrencyCategoryEnum.BagToken:
                    priority = 3;
                    break;
                case CurrencyCategoryEnum.AbilityToken:
                    priority = 5;
                    break;
                case CurrencyCategoryEnum.CharacterXPCurrency:
                    priority = 6;
                    break;
                case CurrencyCategoryEnum.HealthPack:
                    priority = 7;
                    break;
                case CurrencyCategoryEnum.Gear:
                    priority = 11;
                    break;
                case CurrencyCategoryEnum.NormalCurrency:
                    // HardCurrency and SoftCurrency get int.MaxValue so they rank above every
                    // other reward. Any other normal currency gets 100.
                    switch (Entry.ItemRewarded.Currency.ID)
                    {
                        case "HardCurrency":
                            priority = int.MaxValue;
                            break;
                        case "SoftCurrency":
                            priority = int.MaxValue;
                            break;
                        default:
                            priority = 100;
                            break;
                    }
                    break;
            }
        }
        else if (Entry.ItemRewarded.Poster != null)
        {
            priority = 0;
        }
        else if (Entry.ItemRewarded.Skin != null)
        {
            priority = 4;
        }
    }

}
/// <summary>
/// Reward item class
/// </summary>
public class RewardEntry
{
	/// <summary>
	/// The item need to reward.
	/// </summary>
	public string DisplayName{get{ return ItemRewarded == null ? null : ItemRewarded.GetItemName();}}
	public int Amount{get;set;}
	public int Weight{get;set;}
	public int Priority{get;set;}
	public string IconPath { get; private set; }
	public string nameOverride { get; private set; }
	public string iconOverride { get; private set; }
	/// <summary>
	/// The default of -1 means no override. Any value of 0 or more replaces Amount in GetItemCount.
	/// </summary>
	public int countOverride { get; private set; }
	public string rewardAsString { get; private set; }
	public InventoryItem ItemRewarded;
	public RewardEntry ConvertedToItem { get; set; }
	/// <summary>
	/// reward is the string get from result entry
	/// </summary>
	/// <param name="reward">Reward.</param>
	public RewardEntry(string reward, string nameOverride = null, string iconOverride = null, int countOverride = -1, bool ignoreError = false)
	{
		this.rewardAsString = reward;
		// For "Gem:50" the split gives ["Gem","50"], so amount is 50. For "Gem" amount stays 1.
		// For "Gem:x" TryParse fails and sets amount to 0.
		var split = reward.Split(':');
		int amount=1;
		if(split.Length>1)
		{
			int.TryParse(split[1], out amount);
		}
		this.Fill(itemId: split[0], amount: amount, ignoreError: ignoreError, nameoverride: nameOverride, iconoverride: iconOverride, countoverride: countOverride);
	}
	
	/// <summary>
	/// Weight is assigned before Fill, and Fill throws ArgumentException when the id matches no
	/// known data.
	/// </summary>
	public RewardEntry(string itemId, int amount, int weight=0,int dropLevel = -1, PosterUsageType _poster_usage = PosterUsageType.None, int balance = 0, bool ignoreError = false)
	{
		Weight = weight;		
		this.Fill(itemId: itemId, amount: amount, dropLevel: dropLevel, _poster_usage: _poster_usage, balance: balance, ignoreError: ignoreError);
	}

	public RewardEntry(InventoryItem inv, int amount = 0)
	{
		this.Fill(inv: inv, amount: amount);
	}

	/// <summary>
	/// Stores the given item as it is, with no data lookup or validation, and inv may be null.
	/// </summary>
	public void Fill(InventoryItem inv, int amount, string nameoverride = null, string iconoverride = null, int countoverride = -1)
	{
		ItemRewarded = inv;
		Amount = amount;

		this.nameOverride = nameoverride;
		this.iconOverride = iconoverride;
		this.countOverride = countoverride;
	}

	public void Fill(string itemId, int amount, int dropLevel = -1, PosterUsageType _poster_usage = PosterUsageType.None, int balance = 0, string nameoverride = null, string iconoverride = null, int countoverride = -1, bool ignoreError = false)
	{
		// Every manager is queried, but only the first non-null result in the order badge, poster,
		// currency, skin and group is used. The dropLevel value reaches only badges.
		BadgeData badge 	= DataManager<BadgeDataManager, BadgeData>.	Instance.GetData(itemId, true);
		PosterData poster 	= DataManager<PosterDataManager, PosterData>.	Instance.GetData(itemId, true);
		CurrencyData currency = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData(itemId, true);
		GachaWeightTable group = DataManager<GachaPoolDataManager, GachaWeightTable>.Instance.GetData(itemId, true);
		SkinData skin = DataManager<SkinDataManager, SkinData>.Instance.GetData(itemId, true);
		
		bool isValid = false;
		if (badge != null) {
			ItemRewarded = new InventoryItem(badge, dropLevel);
		} else if (poster != null) {
			ItemRewarded = new InventoryItem(poster);
		} else if (currency != null) {
			ItemRewarded = new InventoryItem(currency);
		} else if (skin != null) {
			ItemRewarded = new InventoryItem(skin);
		} else if (group != null) {
			// group
			isValid = true;
		}

		if(!isValid)
		{	// not group
			isValid = !(ItemRewarded==null);
		}

		if(ItemRewarded != null)
		{
			ItemRewarded.PosterUsage = _poster_usage;
			ItemRewarded.Balance = balance;
		}

		// Poster usage and balance are applied before this check, but Amount and the overrides are
		// set only after it passes.
		if(!isValid)
		{
			throw new System.ArgumentException();
		}

		Amount = amount;
		nameOverride = nameoverride;
		iconOverride = iconoverride;
		countOverride = countoverride;
	}

	public string GetItemName()
	{
		if (!string.IsNullOrEmpty(nameOverride))
		{
			return nameOverride;
		}
		if (ItemRewarded != null)
		{
			return ItemRewarded.GetItemName();
		}
		else
		{
			return string.Empty;
		}
	}

	public string GetItemID()
	{
		if (ItemRewarded != null)
		{
			return ItemRewarded.GetItemID();
		}
		else
		{
			return string.Empty;
		}
	}

	public int GetItemCount()
	{
		// An override of 0 is honoured and returns 0, while the default of -1 falls through to
		// Amount.
		if (this.countOverride >= 0)
		{
			return this.countOverride;
		}
		return this.Amount;
	}

	/// <summary>
	/// Only currency rewards carry an HC value. Group-only entries and non-currency items count as
	/// 0.
	/// </summary>
	public float GetHCValue()
	{
		if (this.ItemRewarded == null)
		{
			return 0f;
		}
		else if (this.ItemRewarded.Currency == null)
		{
			return 0f;
		}
		else
		{
			return this.ItemRewarded.Currency.HCValue;
		}
	}
	
		public void LoadItemTextureToImage(UnityEngine.UI.Image image, Action<string, Texture, object> loadTextureCallback = null, object loadTextureCallbackParam = null)
		{
			if (image == null)
			{
				// A null image returns without calling the callback.
				return;
			}
			
			// If the override icon cannot be loaded as a Sprite, control falls through to the
			// item's own icon instead of returning.
			if (!string.IsNullOrEmpty(this.iconOverride))
			{
				Sprite _resource_png = MisaFen.LORNETIAResourceManager.Instance.LoadResource(this.iconOverride, typeof(Sprite)) as Sprite;
				if (_resource_png != null)
				{
					image.sprite = _resource_png;
					image.gameObject.SetActive(true);
					image.enabled = true;
					if (loadTextureCallback != null)
					{
						loadTextureCallback(this.iconOverride, _resource_png.texture, loadTextureCallbackParam);
					}
					return;
				}
			}
			
			if (this.ItemRewarded != null)
				this.ItemRewarded.LoadItemTextureToImage(image, loadTextureCallback, loadTextureCallbackParam);
			else
			{
				// With no item to load, the callback still runs with a null path and texture, so
				// the caller always gets notified once an image is given.
				if (loadTextureCallback != null)
				{
					loadTextureCallback(null, null, loadTextureCallbackParam);
				}
			}
		}
}
