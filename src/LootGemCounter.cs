/*
 * Shows how many loot gems the user has destroyed against the next loot tier's requirement, and
 * switches the counter art to gold from the third tier. Update redraws the label only when the
 * team's gem count changes. Static helpers turn a gem count into the number of tiers earned, using
 * the three MiscParams requirements. Each LootGemIcon gets its tier index here in Awake.
 */
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LootGemCounter : Singleton<LootGemCounter>
{
  public LootGemIcon[]  lootGemIcons;
  public LootGemIcon    mainLootGemIcon;
  public LORNETIATextMeshProUGUI    counterLabel;
  public Image          lootIcon, countGlow;
  public UIToolTipController.Config tooltipConfig;
  Sprite                goldLootSprite;

  private int           lootGemCount = -12345; // Init to something that's NOT 0

	// Use this for initialization
	protected override void Awake ()
  {
    // Initialize the gem icons with their corresponding checkbox index
    for (int i = 0; i < lootGemIcons.Length; ++i)
    {
      // Null entries are skipped, and each icon's index selects which tier requirement it tracks.
      if(lootGemIcons[i] != null)
        lootGemIcons[i].Init(i);
    }

    // Hack up the loot icon
    if (Singleton<SharedSpritesHolder>.Instance.GoldLootIcon != null)
      goldLootSprite = Singleton<SharedSpritesHolder>.Instance.GoldLootIcon;

    // Called after the icons are set up, so they are ready before the base Awake runs.
    base.Awake();
	}

  private void Update()
  {
    if (WPGame.HasInstance)
    {
      string toText = string.Empty;
      // The local shadows the field; this is the number of loot gems the user has destroyed.
      WPGame.TeamInfo team = Singleton<WPGame>.Instance.GetTeam(PlayerType.User);
      int lootGemCount = team != null ? (int)team.lootGemCount : 0;
      if (lootGemCount != this.lootGemCount)
      {
        this.lootGemCount = lootGemCount;
        // The tier earned for the destroyed gem count chooses the denominator, so the label
        // and threshold come from the raw gem total.
        int count = GetEarnedLootCountForNumDestroyedLootGems(lootGemCount);

        switch(count)
        {
          case 0: toText = lootGemCount.ToString() + "/" + MiscParams.OneLootDropReq.ToString(); break;
          case 1: toText = lootGemCount.ToString() + "/" + MiscParams.TwoLootDropReq.ToString(); break;
          // Reached with two or three tiers earned. The gold sprite is applied here and never
          // swapped back while this object lives.
          default:
            if (lootGemCount < MiscParams.ThreeLootDropReq)
              toText = lootGemCount.ToString() + "/" + MiscParams.ThreeLootDropReq.ToString();
            else
              toText = LORNETIALocalization.Get("!!MAX");

            // Set the counter icon to gold loot
            if (goldLootSprite != null)
            {
              if (lootIcon != null)
                lootIcon.sprite = goldLootSprite;
              if (countGlow != null)
                countGlow.sprite = goldLootSprite;
            }
            break;
        }

        if (counterLabel != null)
          counterLabel.text = toText;
      }
    }
  }

  public static int GetEarnedLootCount()
  {
    return GetEarnedLootCountForTeam((int)PlayerType.User);
  }

  public static int GetEarnedLootCountForTeam(int teamIndex)
  {
    WPGame.TeamInfo team = WPGame.HasInstance ? Singleton<WPGame>.Instance.GetTeam((PlayerType)teamIndex) : null;
    if (team == null)
      return 0;

    return GetEarnedLootCountForNumDestroyedLootGems((int)team.lootGemCount);
  }

  public static int GetEarnedLootCountForNumDestroyedLootGems(int lootGemCount)
  {
    int value = 0;

    // Counts how many requirements the gem total meets, ignoring any requirement that is zero or
    // less. Example: requirements 10, 20 and 30 with 25 gems give 2.
    int[] LootDropReq = new int[] { MiscParams.OneLootDropReq, MiscParams.TwoLootDropReq, MiscParams.ThreeLootDropReq };
    for (int i = 0; i < 3; ++i)
    {
      if (LootDropReq[i] > 0 && lootGemCount >= LootDropReq[i])
        ++value;
    }

    return value;
  }

  /// <summary>
  /// Returns the icon for the next tier still to be earned, or null once the earned count reaches
  /// the number of icons.
  /// </summary>
  public LootGemIcon GetNextLootGemTarget(int lootGemCount)
  {
    int earnedLootCount = GetEarnedLootCountForNumDestroyedLootGems(lootGemCount);
    if (earnedLootCount < lootGemIcons.Length)
      return lootGemIcons[earnedLootCount];
    return null;
  }

  public void HACKFixLabel()
  {
    if (counterLabel != null)
    {
      // Writing an empty string and then the same text makes the label see changed values even
      // though the final string is unchanged.
      string str = counterLabel.text;
      counterLabel.text = string.Empty;
      counterLabel.text = str;
    }
  }

  public void OnTapLoot()
  {
    string lootTipStr = LORNETIALocalization.Get("!!BATTLE_LOOT_TIP");
    // The tooltip is anchored to this counter's object using tooltipConfig.
    Singleton<UIToolTipController>.Instance.Show(this.gameObject, this.tooltipConfig, lootTipStr);
  }

}
