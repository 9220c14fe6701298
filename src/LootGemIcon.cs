/*
 * Fills one loot gem icon with the user's progress through its tier and shows a check once the
 * tier's requirement is met. Init maps tier index 0, 1, or 2 or higher to the range from the
 * previous requirement (0 for the first tier) up to its own. Update reads displayedLootGemCount
 * every frame.
 */
using MisaFen;
using UnityEngine;
using UnityEngine.UI;

public class LootGemIcon : MonoBehaviour
{
  public Image          lootGemFill;
  public GameObject     lootGemImage;
  public Image          background;
  public Image          check;
  public UITweenController  checkTween;

  private int lootIndex;
  /// <summary>
  /// Starts at -1 so that the first Update always applies the checked state.
  /// </summary>
  private int isChecked = -1;

  private int requiredLootGemCount = -1;

  private int progressStart = -1;

  public void Init(int idx)
  {
    lootIndex = idx;
    if (check != null)
      check.gameObject.SetActive(false);

    requiredLootGemCount = idx == 0 ? MiscParams.OneLootDropReq : idx == 1 ? MiscParams.TwoLootDropReq : MiscParams.ThreeLootDropReq;
    progressStart = idx == 0 ? 0 : idx == 1 ? MiscParams.OneLootDropReq : MiscParams.TwoLootDropReq;
  }

  void Update()
  {
    WPGame.TeamInfo teamInfo = WPGame.HasInstance ? Singleton<WPGame>.Instance.GetTeam(PlayerType.User) : null;
    if (teamInfo == null)
      return;
    int displayedGems = (int)teamInfo.displayedLootGemCount;
    // A requirement of zero or less never checks and leaves the fill at 0.
    int currChecked = (requiredLootGemCount > 0 && displayedGems >= requiredLootGemCount) ? 1 : 0;
    if (currChecked != isChecked)
    {
      isChecked = currChecked;
      if (currChecked == 1 && checkTween != null)
        checkTween.Play();
      if (lootGemImage != null)
        lootGemImage.gameObject.SetActive(currChecked > 0);
    }

    // Example: with progressStart 10 and requirement 20, 15 displayed gems give 0.5. Counts below
    // the range clamp to 0, and higher counts give values above 1.
    float currentProgressTowardNextLoot = requiredLootGemCount <= 0 ? 0.0f : Mathf.Max(0.0f, (displayedGems - progressStart) / (float)(requiredLootGemCount - progressStart));

    if (lootGemFill != null)
      lootGemFill.fillAmount = currentProgressTowardNextLoot;
  }
}
