/*
 * Shows one skin's icon on a tile and toggles the lock and new-stack icons from that skin's stack
 * state. Populate moves the change subscription from the previous skin visual to the new one and
 * starts an on-demand texture load, keeping its id for cancellation. It then hides every marker
 * and applies the current stack state, except for the group's default skin. Later changes to the
 * stack state arrive through the NewSkinsStackManager callback, and OnDestroy cancels the load and
 * drops the subscription.
 */
using System;
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PosterSkinTileScript : MonoBehaviour
{
  [SerializeField]
  private Image skinImage;
  [SerializeField]
  private GameObject lockIcon;
  [SerializeField]
  private GameObject stackIcon;
  [SerializeField]
  private LORNETIATextMeshProUGUI stackLabel;
  private int skinImageLoadId;

  public SkinVisualData skinVisual { get; private set; }

  public void Populate(WrestlerItem wrestler, SkinVisualData skinVisual)
  {
    // This must run before skinVisual is replaced, because unsubscribing looks up the skin ID from
    // the old visual.
    this.UnsubscribeToSkinStackChanged();

    this.skinVisual = skinVisual;

    this.SubscribeToSkinStackChanged();

    skinImageLoadId = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(this.skinVisual.SkinIcon, this.skinImage, null, null, false, true, null, 0.5f);
    this.lockIcon.SetActive(false);
    this.stackIcon.SetActive(false);
    this.stackLabel.gameObject.SetActive(false);

    if (wrestler.Form.SSGroup.DefaultSkinVisualID != this.skinVisual.ID)
      this.UpdateSkinStack(Singleton<NewSkinsStackManager>.Instance.GetStackType(this.skinVisual.GetSkinDataID()));
  }

  private void OnDestroy()
  {
    this.CancelSkinImageLoad();
    this.UnsubscribeToSkinStackChanged();
  }

  private void CancelSkinImageLoad()
  {
    LORNETIASingleton<LORNETIAResourceManager>.Instance.StopLoadResourceCoroutine(this.skinImageLoadId, true);
    LORNETIASingleton<LORNETIAResourceManager>.Instance.RemoveOdlLoadingIcon(this.skinImage);
  }

  private void SubscribeToSkinStackChanged()
  {
    // Both helpers return early when there is no visual yet (the first Populate), no manager
    // instance, or no skin data for the visual.
    if (this.skinVisual == null || !Singleton<NewSkinsStackManager>.HasInstance)
      return;
    SkinData skinData = this.skinVisual.GetSkinData();
    if (skinData == null)
      return;
    Singleton<NewSkinsStackManager>.Instance.SubscribeToChanged(skinData.ID, new Action<SkinStackType>(this.UpdateSkinStack));
  }

  private void UnsubscribeToSkinStackChanged()
  {
    if (this.skinVisual == null || !Singleton<NewSkinsStackManager>.HasInstance)
      return;
    SkinData skinData = this.skinVisual.GetSkinData();
    if (skinData == null)
      return;
    Singleton<NewSkinsStackManager>.Instance.UnsubscribeFromChanged(skinData.ID, new Action<SkinStackType>(this.UpdateSkinStack));
  }

  private void UpdateSkinStack(SkinStackType StackCountType)
  {
    switch (StackCountType)
    {
      case SkinStackType.Locked:
        this.lockIcon.SetActive(true);
        this.stackIcon.SetActive(false);
        break;
      case SkinStackType.New:
        this.lockIcon.SetActive(false);
        this.stackIcon.SetActive(true);
        break;
      // Any stack type other than Locked or New hides both icons.
      default:
        this.lockIcon.SetActive(false);
        this.stackIcon.SetActive(false);
        break;
    }
  }
}
