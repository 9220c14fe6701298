/*
 * Turns clicks on the player's ability tiles and consumables button into selection, an info
 * flyout, and ability use on the battle HUD. A first click on a collapsed, usable tile waits
 * DOUBLE_CLICK_TIME in a coroutine. A second click on the same slot inside that window uses the
 * ability at once; otherwise the tile extends and the ability flyout opens, and clicking the
 * selected tile again uses it. selectedSlot, abilityFlyoutScript and consumableFlyoutScript are
 * the shared state: opening one flyout hides the other, and OnCloseAbilityFlyout /
 * OnCloseConsumableFlyout clear that state. While a flyout is open, the team controllers and
 * character decorators are hidden.
 */
using MisaFen;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HUDPlayerAbilitiesController : HUDCommonAbilitiesController
{
  /// <summary>
  /// Window in seconds in which a second click on the same tile counts as a double click and uses
  /// the ability without showing the flyout.
  /// </summary>
  private const float DOUBLE_CLICK_TIME = .25f;
  public static string PREFAB_NAME = "battle_hud_player_abilities";

  public GameObject consumablesFlyoutPrefab;
  public GameObject consumablesButton;
  public Transform abilityFlyoutParent;
  public UITweenController collapseTween;
  public UITweenController expandTween;
  public AudioClip clickSound;
  public AudioClip FlyOutShowSound;
  public AudioClip FlyOutHideSound;

  /// <summary>
  /// Cached in Populate; when present, the button is hidden through alpha instead of being
  /// deactivated.
  /// </summary>
  private CanvasGroup consumablesCanvas = null;

  /// <summary>
  /// Tuning for PlayUseConsumableAnimation: useTileCurve is sampled with normalised time 0..1 to
  /// drive the turn, the move to the spawn point and the shrink, and totalTime is the length in
  /// seconds.
  /// </summary>
  [Serializable]
  public class ConsumableUseAnimationData
  {
    public AnimationCurve useTileCurve;
    public float totalRotation = 180.0f;
    public float totalTime = 5.0f;
  }
  public ConsumableUseAnimationData consumableAnimation;

  /// <summary>
  /// Pending single-click coroutine; non-null means a first click is still waiting for a possible
  /// second one.
  /// </summary>
  private IEnumerator coDoubleClick = null;

  private HUDAbilityFlyoutScript abilityFlyoutScript = null;
  private HUDConsumableFlyoutScript consumableFlyoutScript = null;
  /// <summary>
  /// Slot whose tile is extended with its flyout open, or -1 when none is selected.
  /// </summary>
  private int selectedSlot = -1;
  /// <summary>
  /// Slot of the pending click, compared with the next click to decide whether it is a double
  /// click.
  /// </summary>
  private int clickSlot = -1;
  /// <summary>
  /// Set while the consumable tile flies, so closing the consumable flyout does not bring the team
  /// controllers back mid-animation.
  /// </summary>
  private bool isPlayingConsumableAnimation = false;

  public override void Populate(PlayerType player)
  {
    base.Populate(player);
    // The button shows only outside PVP, after the tutorial is complete, and when at least one
    // selected consumable ID is non-empty; an empty or all-empty list keeps it hidden.
    if (consumablesButton != null)
    {
      bool hasConsumablesSelected = false;
      if (!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP && Singleton<TutorialController>.Instance.IsFTUEComplete())
      {
        List<string> selectedIDs = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedConsumableIDs;
        if (selectedIDs.Count > 0)
          hasConsumablesSelected = selectedIDs.Exists(c => !String.IsNullOrEmpty(c));
      }

      consumablesButton.SetActive(hasConsumablesSelected);
      consumablesCanvas = consumablesButton.GetComponent<CanvasGroup>();
    }
  }

  public override void Expand(bool doExpand, bool animate = true)
  {
    // Skips a call that asks for the state already shown, so the tween is not replayed.
    if (expanded == doExpand && expanded != null)
      return;

    base.Expand(doExpand, animate);

    UITweenController tween = doExpand ? expandTween : collapseTween;
    if (tween != null)
    {
      tween.Play();
      // ForceEnd right after Play jumps the tween to its end state when no animation is wanted.
      if (!animate)
        tween.ForceEnd();
    }
  }

  public override bool IsExpandTweenPlaying()
  {
    return (expandTween != null && expandTween.AnyTweenPlaying() || base.IsExpandTweenPlaying());
  }

  //
  // ABILITIES
  //
  private bool allowInteraction(int slot)
  {
    // Accepts a click only for a real slot whose tile is not mid-extend tween, on P1Turn with
    // input enabled; -1 is rejected before TileScripts is indexed.
    return slot >= 0 && !TileScripts[slot].IsExtendTweenPlaying() &&
        Singleton<WPGame>.Instance.GetCurrentGameState() == GameState.P1Turn &&
        !Singleton<WPGame>.Instance.disableUserInput;
  }

  public void OnClickAbility(int slot)
  {
    bool expandTile = true;
    if (!allowInteraction(slot))
      return;

    bool doubleClick = false;
    // Any pending click is cancelled here, and it counts as a double click only when it was on the
    // same slot; a click on another tile drops the first tile's pending click.
    if (coDoubleClick != null)
    {
      StopCoroutine(coDoubleClick);
      coDoubleClick = null;
      doubleClick = (clickSlot == slot);
    }

    AbilityFillTileScript tileScript = TileScripts[slot];
    // Only a collapsed, usable tile with no flyout open waits for a second click; a double click,
    // an extended tile, an open flyout or an unusable ability is processed at once. Example: two
    // clicks 0.1 s apart on slot 2 give doubleClick true on the second, and the ability is used
    // directly.
    if (!doubleClick && tileScript.isExtended != expandTile && tileScript.CanBeUsed() && !isShowingFlyout())
    {
      clickSlot = slot;
      coDoubleClick = OnClickAbilityWait(slot);
      StartCoroutine(coDoubleClick);
    }
    else
    {
      OnClickAbilityProcess(slot, doubleClick);
    }
  }

  private IEnumerator OnClickAbilityWait(int slot)
  {
    yield return new WaitForSeconds(DOUBLE_CLICK_TIME);
    // Cleared before processing so that the next click starts a fresh wait instead of being
    // treated as a double click.
    coDoubleClick = null;
    OnClickAbilityProcess(slot, false);
  }

  private void OnClickAbilityProcess(int slot, bool useImmediately)
  {
    Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(TileScripts[slot].clickSound);
    if (consumableFlyoutScript != null)
    {
      consumableFlyoutScript.Hide();
      consumableFlyoutScript = null;
    }

    // Clicking the tile that is already selected confirms it and uses its ability.
    if (selectedSlot == slot)
    {
      // Trigger ability
      UseAbility();
    }
    else
    {
      if (selectedSlot >= 0)
      { // Collapse last one
        TileScripts[selectedSlot].ExtendTile(false);
      }

      selectedSlot = slot;

      // Set by a double click or a flyout tap. On success the tile is not extended and any open
      // flyout is hidden; if the ability can't be used, it falls through to select the tile and
      // show its flyout.
      if (useImmediately)
      {
        bool didAbility = UseAbility();
        if (didAbility)
        {
          if (abilityFlyoutScript != null)
          {
            abilityFlyoutScript.Hide();
            abilityFlyoutScript = null;
          }
          return;
        }
      }

      TileScripts[slot].ExtendTile(true);

      if (abilityFlyoutScript == null)
      {
        GameObject flyout = Instantiate(abilityFlyoutPrefab, abilityFlyoutParent);
        abilityFlyoutScript = flyout.GetComponent<HUDAbilityFlyoutScript>();
      }
      else
      {
        // Reuses the open flyout, resetting it to hidden so Show plays again for the new ability.
        abilityFlyoutScript.ResetToHidden();
      }
      Singleton<BattleHudController>.Instance.AbilityPopupShowingPlayer = Singleton<WPGame>.Instance.Players[0];
      abilityFlyoutScript.Populate(TileScripts[slot].Ability, slot);
      abilityFlyoutScript.controller = this;
      abilityFlyoutScript.Show();
      ShowTeamControllers(false);
    }
  }

  /// <summary>
  /// A tap on the flyout acts like a double click on the selected tile; with nothing selected,
  /// allowInteraction rejects it.
  /// </summary>
  public void OnClickAbilityFlyout()
  {
    if (!allowInteraction(selectedSlot))
      return;
    OnClickAbilityProcess(selectedSlot, true);
  }
  /// <summary>
  /// Needs a non-null ability that can be used and is eligible for the current player. Switching to
  /// Idle makes later clicks fail allowInteraction while the effect runs. Returns false with no
  /// side effects otherwise.
  /// </summary>
  private bool UseAbility()
  {
    AbilityFillTileScript abilityScript = TileScripts[selectedSlot];

    AbilityState currentAbility = abilityScript.Ability;
    if (currentAbility != null && currentAbility.CanBeUsed() && Singleton<WPGame>.Instance.CurrentPlayer.IsAbilityEligible(currentAbility))
    {
      Singleton<WPGame>.Instance.SetGameState(GameState.Idle);
      StartCoroutine(TriggerAbilityUseEffect(abilityScript));
      WPAnalyticsManager.Instance.AddBattlePlayerMovesUsed();
      return true;
    }
    return false;
  }

  /// <summary>
  /// Order matters: the use animation plays, then selection is cleared and the flyout hidden, then
  /// the tile collapses and its tween is awaited, and only then does the ability sequence start.
  /// </summary>
  private IEnumerator TriggerAbilityUseEffect(AbilityFillTileScript abilityScript)
  {
    yield return StartCoroutine(abilityScript.PlayUseAnimation());

    selectedSlot = -1;
    if (abilityFlyoutScript != null)
    {
      abilityFlyoutScript.Hide();
    }
    abilityScript.ExtendTile(false);
    while (abilityScript.IsExtendTweenPlaying())
    { 
      yield return null;
    }

    Singleton<BattleHudController>.Instance.TriggerAbilitySequence(abilityScript.Ability);
    Singleton<BattleHudController>.Instance.ShowPlayersTurnHUD(false);
  }

  public void OnCloseAbilityFlyout()
  {
    // Cleared before ShowTeamControllers, which restores the controllers only when both flyout
    // references are null.
    abilityFlyoutScript = null;
    if (selectedSlot >= 0)
    {
      TileScripts[selectedSlot].ExtendTile(false);
      selectedSlot = -1;
    }
    ShowTeamControllers(true);
  }

  //
  // CONSUMABLE
  //
  public void OnClickConsumables()
  {
    // Same turn and input checks as allowInteraction, without a slot.
    if (Singleton<WPGame>.Instance.GetCurrentGameState() != GameState.P1Turn ||
        Singleton<WPGame>.Instance.disableUserInput)
      return;

    Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(clickSound);
    Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(FlyOutShowSound);
    if (abilityFlyoutScript != null)
    {
      // Hide ability flyout
      abilityFlyoutScript.Hide();
      abilityFlyoutScript = null;

      // Collapse Tile
      if (selectedSlot >= 0)
      {
        TileScripts[selectedSlot].ExtendTile(false);
        selectedSlot = -1;
      }
    }

    // Show flyout
    Singleton<BattleHudController>.Instance.AbilityPopupShowingPlayer = Singleton<WPGame>.Instance.Players[0];
    // Parented beside the ability tile grid and placed at the button's world position so it opens
    // from the button.
    GameObject flyout = Instantiate(consumablesFlyoutPrefab, abilityTileGrid.parent, false);
    flyout.transform.position = consumablesButton.transform.position;
    HUDConsumableFlyoutScript flyoutScript = flyout.GetComponent<HUDConsumableFlyoutScript>();
    flyoutScript.Populate();
    flyoutScript.controller = this;
    flyoutScript.Show();
    consumableFlyoutScript = flyoutScript;

    if (consumablesCanvas != null)
      consumablesCanvas.alpha = 0.0f;
    else
      consumablesButton.SetActive(false);

    ShowTeamControllers(false);
  }

  public void OnCloseConsumableFlyout()
  {
    consumableFlyoutScript = null;
    if (consumablesCanvas != null)
      consumablesCanvas.alpha = 1.0f;
    else
      consumablesButton.SetActive(true);

    if (!isPlayingConsumableAnimation)
      ShowTeamControllers(true);

    Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(FlyOutHideSound);
  }

  /// <summary>
  /// Does nothing unless the consumable flyout is open, because the tile is read from it; the
  /// parameter shadows the field and indexes the flyout's consumable tiles. A copy of the tile
  /// image flies from the tile to the VFX spawn point while the original is hidden.
  /// </summary>
  public IEnumerator PlayUseConsumableAnimation(int selectedSlot)
  {
    if (consumableFlyoutScript == null)
      yield break;

    isPlayingConsumableAnimation = true;

    Transform spawnPoint = Singleton<ParticleCanvasController>.Instance.VFXSpawnPointAbility;
    GameObject selectedTile = consumableFlyoutScript.mConsumableTiles[selectedSlot].consumableImage.gameObject;
    GameObject dupTileObj = spawnPoint.InstantiateAsChild(selectedTile);
    selectedTile.SetActive(false);

    Vector3 startPos = selectedTile.transform.position;
    dupTileObj.transform.position = startPos;

    Vector3 endPos = spawnPoint.position;
    // The copy starts at 1.5 times its own scale and ends at two thirds of that, which is its
    // original scale.
    Vector3 startScale = dupTileObj.transform.localScale * 1.5f;
    Vector3 endScale = startScale * 0.667f; // Kinda equals to 40px/60px

    consumableFlyoutScript.Hide();
    consumableFlyoutScript = null;
    Singleton<BattleHudController>.Instance.ShowPlayersTurnHUD(false);

    float elapsedTime = 0.0f;
    Vector3 displacement = startPos - endPos;
    while (elapsedTime < consumableAnimation.totalTime)
    {
      elapsedTime += Time.deltaTime;
      // Each frame the offset from the spawn point is turned about the z axis by the curve-scaled
      // angle and kept, so the turns add up. The point is then pulled toward endPos by the same
      // curve value, reaching it when the curve reaches 1.
      displacement = Quaternion.AngleAxis((float)(consumableAnimation.totalRotation * consumableAnimation.useTileCurve.Evaluate(elapsedTime / consumableAnimation.totalTime)), Vector3.forward) * displacement;
      Vector3 posOnCircle = endPos + displacement;
      Vector3 alteredPos = Vector3.Lerp(posOnCircle, endPos, consumableAnimation.useTileCurve.Evaluate(elapsedTime / consumableAnimation.totalTime));
      Vector3 alteredScale = Vector3.Lerp(startScale, endScale, consumableAnimation.useTileCurve.Evaluate(elapsedTime / consumableAnimation.totalTime));

      dupTileObj.transform.position = alteredPos;
      dupTileObj.transform.localScale = alteredScale;

      yield return null;
    }

    Destroy(dupTileObj);
    isPlayingConsumableAnimation = false;
    yield return null;
  }

  public bool isShowingFlyout()
  {
    // True while either flyout reference is held, which also blocks the double-click wait in
    // OnClickAbility.
    return abilityFlyoutScript != null || consumableFlyoutScript != null;
  }

  public void CloseFlyouts()
  {
    // Collapses the selected tile and hides both flyouts, clearing all selection state at once.
    if (selectedSlot >= 0)
    {
      TileScripts[selectedSlot].ExtendTile(false, false);
      selectedSlot = -1;
    }
    if (abilityFlyoutScript != null)
    {
      abilityFlyoutScript.Hide();
      abilityFlyoutScript = null;
    }
    if (consumableFlyoutScript != null)
    {
      consumableFlyoutScript.Hide();
      consumableFlyoutScript = null;
    }
  }

  private void ShowTeamControllers(bool show)
  {
    // Hiding is always applied. Showing happens only on P1Turn with no flyout left, so closing one
    // flyout while the other is open leaves them hidden.
    if (!show ||
        Singleton<WPGame>.Instance.GetCurrentGameState() == GameState.P1Turn && abilityFlyoutScript == null && consumableFlyoutScript == null)
    {
      Singleton<BattleHudController>.Instance.ShowTeamController(show, PlayerType.User);
      Singleton<BattleHudController>.Instance.ShowTeamController(show, PlayerType.Opponent);
      Singleton<BattleHudController>.Instance.ShowCharacterDecorators(show);
    }
  }
}
