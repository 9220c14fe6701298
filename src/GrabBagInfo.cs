/*
 * Wraps a grab bag's available and unclaimed server entries and turns the bag's reward pools into
 * grouped, sorted display data. GeneratePool walks the bag's pool IDs and builds one PoolItemData
 * per weighted pool entry, classifying it by its generated inventory item. It groups the items
 * into PoolGroups and sorts each group by worth. The data, useToken and count properties read the
 * available bag first and fall back to the unclaimed one. Refresh re-fetches the available bag
 * from GrabBagManager's purchasable dictionary by the current bag ID.
 */
using UnityEngine;
using System.Collections.Generic;

public class GrabBagInfo {
  /// <summary>
  /// Classification used to group pool items; Invalid is -1 so the real kinds start at 0, and
  /// GeneratePool drops any item still Invalid after construction.
  /// </summary>
  public enum PoolItemType {
    Invalid = -1,
    PosterWrestler,
    PosterWrestlerAcrobat,
    PosterWrestlerPowerhouse,
    PosterWrestlerShowboat,
    PosterWrestlerStriker,
    PosterWrestlerTechnician,
    PosterWrestlerTrickster,
    Token,
    Currency,
    CurrencySoft,
    CurrencyHard,
    Skin,
  }

  /// <summary>
  /// One weighted pool entry: the inventory item generated from its pool data, its classification,
  /// and val, the numeric worth used for sorting.
  /// </summary>
  public class PoolItemData {
    public PoolItemType type { get; private set; }
    public InventoryItem inventory { get; private set; }
    public GrabBagPoolData grabBagPool { get; private set; }
    public int val { get; private set; }
    public int TokenRarity { get; private set; }
    public string tokenTier { get; private set; }

    public int weight { get; private set; }

    public PoolItemData(GrabBagPoolData data, int aWeight) {
      grabBagPool = data;
      weight = aWeight;

      // The inventory item is generated once here; if it is null or matches no case below, type
      // stays Invalid and the item is discarded by GeneratePool.
      inventory = data.GenerateInventoryItem();
      type = PoolItemType.Invalid;
      tokenTier = string.Empty;
      if (inventory != null) {
        switch (inventory.ItemType) {
        case InventoryItemType.Poster:
          // A poster qualifies only when it names a wrestler; posters without a WrestlerID stay
          // Invalid.
          if (inventory.Poster != null && !string.IsNullOrEmpty(inventory.Poster.WrestlerID)) {
            // Generic PosterWrestler is the fallback when AbilityColor is none of the six colors
            // handled below.
            type = PoolItemType.PosterWrestler;
            switch (inventory.Poster.AbilityColor) {
            case GemType.Black:
              type = PoolItemType.PosterWrestlerStriker;
              break;
            case GemType.Blue:
              type = PoolItemType.PosterWrestlerAcrobat;
              break;
            case GemType.Green:
              type = PoolItemType.PosterWrestlerTechnician;
              break;
            case GemType.Purple:
              type = PoolItemType.PosterWrestlerTrickster;
              break;
            case GemType.Red:
              type = PoolItemType.PosterWrestlerPowerhouse;
              break;
            case GemType.Yellow:
              type = PoolItemType.PosterWrestlerShowboat;
              break;
            }

            // The recruit's rarity becomes the sort key; a poster with no recruit gets 0 and sorts
            // first.
            val = inventory.Poster.WrestlerToRecruit == null ? 0 : inventory.Poster.WrestlerToRecruit.Rarity;
          }
          break;
        case InventoryItemType.Currency:
          if (inventory.Currency != null) {
            type = PoolItemType.Currency;
            // Only DirectPurchase currencies with exactly these IDs become CurrencySoft or
            // CurrencyHard; any other currency stays the generic Currency type, which GeneratePool
            // groups per item ID.
            if (inventory.Currency.CurrencyCategory == CurrencyCategory.DirectPurchase) {
              if (inventory.Currency.ID == "HardCurrency") {
                type = PoolItemType.CurrencyHard;
              } else if (inventory.Currency.ID == "SoftCurrency") {
                type = PoolItemType.CurrencySoft;
              }
            }

            // The amount is the text after the first colon of the pool's ItemID, e.g. "abc:250"
            // gives val 250; with no colon val stays 0, and a non-numeric part makes
            // Convert.ToInt32 throw.
            string[] tokenKey = grabBagPool.ItemID.Split(':');
            if (tokenKey.Length > 1) {
              val = System.Convert.ToInt32(tokenKey[1]);
            }
          }
          break;
        case InventoryItemType.Skin:
          if (inventory.Skin != null) {
            type = PoolItemType.Skin;
            // Every skin gets the same val of 1, so skin groups end up ordered by item ID alone.
            val = 1;
          }
          break;
        }
      }
    }
  }

  /// <summary>
  /// Items sharing a type, and for Token, Currency and Skin also a tier or item ID; the group's
  /// type is read from its first item.
  /// </summary>
  public class PoolGroup {
    public List<PoolItemData> items = new List<PoolItemData>();

    public PoolGroup() {
    }

    public PoolItemType type {
      get {
        // An empty or null item list reports Invalid, which falls to the default branch of
        // MysteryData.
        return items == null || items.Count <= 0 ? PoolItemType.Invalid : items[0].type;
      }
    }

    /// <summary>
    /// Both comparers sort ascending and break ties with an ordinal-style string CompareTo on the
    /// item IDs, so equal-worth items keep a stable, repeatable order.
    /// </summary>
    public void SortItemsByWorth() {
      if (type == PoolItemType.Token) {
        items.Sort(CompareWorthToken);
      } else {
        items.Sort(CompareWorth);
      }
    }

    private int CompareWorth( PoolItemData itm1, PoolItemData itm2 ) {
      // Subtraction gives the sign: val 1 against val 3 yields -2, so the val-1 item sorts ahead.
      int dif = itm1.val - itm2.val;
      if (dif == 0) {
        return itm1.inventory.GetItemID().CompareTo(itm2.inventory.GetItemID());
      }
      return dif;
    }

    private int CompareWorthToken( PoolItemData itm1, PoolItemData itm2 ) {
      int dif = itm1.TokenRarity - itm2.TokenRarity;
      if (dif == 0) {
        return itm1.inventory.GetItemID().CompareTo(itm2.inventory.GetItemID());
      }
      return dif;
    }

    /// <summary>
    /// Builds the card text for the group: generic Currency copies icon, name and description from
    /// the first item's currency, soft and hard use the manager's entry with the title replaced by
    /// the currency name, and other types ask the manager by type alone. It returns null when a
    /// Token group is empty or a Currency group lacks a currency.
    /// </summary>
    public GrabBagMysteryData MysteryData {
      get {
        GrabBagMysteryData mysteryData = null;

        switch (type) {
        case PoolItemType.Token:
          if (items.Count > 0) {
            mysteryData = DataManager<GrabBagMysteryDataManager, GrabBagMysteryData>.Instance.GetMysteryData(type, items[0]);
          }
          break;
        case PoolItemType.Currency:
          if (items != null && items.Count > 0 && items[0] != null && items[0].inventory.Currency != null) {
            mysteryData = new GrabBagMysteryData();
            mysteryData.TextureName = items[0].inventory.Currency.IconTexture;
            mysteryData.Title = items[0].inventory.Currency.CurrencyName;
            mysteryData.Description = items[0].inventory.Currency.Description;
          }
          break;
        case PoolItemType.CurrencySoft:
          CurrencyData currency = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData("SoftCurrency", true);
          mysteryData = DataManager<GrabBagMysteryDataManager, GrabBagMysteryData>.Instance.GetMysteryData(type, null);
          mysteryData.Title = currency.CurrencyName;
          break;
        case PoolItemType.CurrencyHard:
          currency = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData("HardCurrency", true);
          mysteryData = DataManager<GrabBagMysteryDataManager, GrabBagMysteryData>.Instance.GetMysteryData(type, null);
          mysteryData.Title = currency.CurrencyName;
          break;
        default:
          mysteryData = DataManager<GrabBagMysteryDataManager, GrabBagMysteryData>.Instance.GetMysteryData(type, null);
          break;
        }

        return mysteryData;
      }
    }

    /// <summary>
    /// Token groups are clickable only if their first item has a non-empty tokenTier, and Currency
    /// groups only if their first item carries a currency; every other type, including Invalid,
    /// returns true.
    /// </summary>
    public bool IsItemClickable() {
      bool result = true;

      switch (type) {
      case PoolItemType.Token:
        if (items.Count > 0) {
          string tokenId = items[0].tokenTier;

          if (string.IsNullOrEmpty(tokenId)) {
            result = false;
          }
        } else {
          result = false;
        }
        break;
      case PoolItemType.Currency:
        // The empty branch keeps the null checks ahead of the member access; only the failing case
        // changes the result.
        if (items != null && items.Count > 0 && items[0] != null && items[0].inventory.Currency != null) {
        } else {
          result = false;
        }
        break;
      }

      return result;
    }
  }

  /// <summary>
  /// When both bags are set, the available one takes precedence for data and useToken.
  /// </summary>
  private GrabBag mAvailableGrabBag;
  private GrabBag mUnclaimedGrabBag;

  /// <summary>
  /// Returns null when neither bag has been set.
  /// </summary>
  public GrabBagData data {
    get {
      if (mAvailableGrabBag != null) {
        return mAvailableGrabBag.Data;
      } else if (mUnclaimedGrabBag != null) {
        return mUnclaimedGrabBag.Data;
      }
      return null;
    }
  }

  public bool useToken {
    get {
      if (mAvailableGrabBag != null) {
        return mAvailableGrabBag.useToken;
      } else if (mUnclaimedGrabBag != null) {
        return mUnclaimedGrabBag.useToken;
      }
      return false;
    }
  }

  public int availableCount {
    get { return mAvailableGrabBag == null ? 0 : mAvailableGrabBag.Stock; }
  }

  public int unclaimedCount {
    get { return mUnclaimedGrabBag == null ? 0 : mUnclaimedGrabBag.Stock; }
  }

  /// <summary>
  /// Requires one of the two bags to be set, since data is null otherwise.
  /// </summary>
  public int maxCount {
    get { return data.Stock; }
  }

  /// <summary>
  /// Only the available bag carries a countdown; an unclaimed-only info reports 0.
  /// </summary>
  public int timeLeft {
    get {
      if (mAvailableGrabBag != null) {
        return mAvailableGrabBag.TimeLeft;
      }
      return 0;
    }
  }

  public void SetAvailableGrabBag( GrabBag bag ) {
    mAvailableGrabBag = bag;
  }

  public void SetUnclaimedGrabBag( GrabBag bag ) {
    mUnclaimedGrabBag = bag;
  }

  /// <summary>
  /// limitedPools of -1 means every pool ID, and larger values are clamped: with 5 IDs, 2 reads the
  /// first two and 9 reads all five. Zero or other negatives read none and return an empty list.
  /// </summary>
  public List<PoolGroup> GeneratePool( int limitedPools = -1 ) {
    List<PoolGroup> pools = new List<PoolGroup>();

    GrabBagData bagData = data;

    if (bagData != null && bagData.BagPoolIDs != null) {

      int iterationCount = limitedPools != -1 ? limitedPools : bagData.BagPoolIDs.Count;
      if (iterationCount > bagData.BagPoolIDs.Count) {
        iterationCount = bagData.BagPoolIDs.Count;
      }

      for (int i = 0; i < iterationCount; ++i) {
        string poolID = bagData.BagPoolIDs[i];

        List<GrabBagPoolWeight> poolList = DataManager<GrabBagPoolDataManager, GrabBagPoolData>.Instance.GetPoolDataListByWeightID(poolID);

        if (poolList != null) {
          for (int j = 0; j < poolList.Count; ++j) {
            GrabBagPoolWeight wGBPData = poolList[ j ];
            // Entries without pool data and items classified Invalid are skipped, so they never
            // create a group.
            if (wGBPData.data == null) {
              continue;
            }
            PoolItemData itemData = new PoolItemData( wGBPData.data, wGBPData.weight );
            if (itemData.type == PoolItemType.Invalid) {
              continue;
            }
            PoolGroup foundPool = null;
            // Linear search for a matching group. Token items must share a tier, and Currency and
            // Skin items must share an item ID, so each distinct currency or skin gets its own
            // group. Posters and soft or hard currency collapse into one group per type.
            for (int k = 0; k < pools.Count; ++k) {
              if (pools[k].type == itemData.type) {
                switch (itemData.type) {
                case PoolItemType.Token:
                  if (pools[k].items.Count > 0 && pools[k].items[0].tokenTier == itemData.tokenTier) {
                    foundPool = pools[k];
                  }
                  break;
                case PoolItemType.Currency:
                case PoolItemType.Skin:
                  if (pools[k].items.Count > 0 && pools[k].items[0].inventory.GetItemID() == itemData.inventory.GetItemID()) {
                    foundPool = pools[k];
                  }
                  break;
                default:
                  foundPool = pools[k];
                  break;
                }
                if (foundPool != null) {
                  break;
                }
              }
            }

            // Unmatched items open a new group, so groups appear in the order their first item was
            // met.
            if (foundPool == null) {
              foundPool = new PoolGroup();
              pools.Add(foundPool);
            }

            foundPool.items.Add(itemData);
          }
        }
      }
    }

    // Sorting waits until all pools are read, so items from different pool IDs are ordered
    // together.
    for (int i = 0; i < pools.Count; ++i) {
      pools[i].SortItemsByWorth();
    }

    return pools;
  }

  /// <summary>
  /// Dictionary.TryGetValue sets mAvailableGrabBag to null when the ID is gone, for example after
  /// UpdateGrabBag removes a sold-out bag; data then falls back to the unclaimed bag.
  /// </summary>
  public void Refresh() {
    GrabBagData bagData = data;
    if (bagData != null) {
      GrabBagManager.Instance.purchaseableGrabBags.TryGetValue(bagData.ID, out mAvailableGrabBag);
    }
  }
}
