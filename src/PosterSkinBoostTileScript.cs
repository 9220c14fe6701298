/*
 * Fills a boost tile's label with a skin progress fraction and the localized boost description,
 * colored by whether the wrestler's skin count has reached the boost's required SkinCount.
 * Populate stores both inputs, counts skins, builds the text as "count/total: description", then
 * picks the complete or incomplete color.
 */
using System.Text;
using MisaFen;
using TMPro;
using UnityEngine;

public class PosterSkinBoostTileScript : MonoBehaviour {
  public LORNETIATextMeshProUGUI BoostLabel;
  public Color IncompleteColor;
  public Color CompleteColor;
  private WrestlerItem wrestler;
  private SkinBoostsData skinBoostData;
  
  public void Populate(WrestlerItem currWrestler, SkinBoostsData skinboostdata)
  {
    this.wrestler = currWrestler;
    this.skinBoostData = skinboostdata;
    int skinCount = this.wrestler.acquiredSkinIDs.Length + 1;
    int savedGroupSkins = 0;
    foreach (SkinData skin in Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Skins)
    {
      if (skin.SSGroupID == this.wrestler.Form.GroupID)
        ++savedGroupSkins;
    }
    // For a wrestler the player does not own, saved skins of the same group are added. For
    // example, 2 acquired IDs give 3, and 4 saved group skins make it 7.
    if (!this.wrestler.IsPlayerOwned)
      skinCount += savedGroupSkins;
    bool complete = skinCount >= this.skinBoostData.SkinCount;
    BuffData buffData = new BuffData(new BoostItem(BoostDataManager.Instance.GetData(this.skinBoostData.BoostID, true)));
    StringBuilder stringBuilder = new StringBuilder();
    stringBuilder.Append(skinCount);
    stringBuilder.Append("/");
    stringBuilder.Append((SkinDataManager.Instance.FindAll(this.wrestler.Form.SSGroup.ID).Count + 1).ToString());
    stringBuilder.Append(": ");
    stringBuilder.Append(LORNETIALocalization.Get(buffData.Desc));
    this.BoostLabel.text = stringBuilder.ToString();
    this.BoostLabel.color = !complete ? this.IncompleteColor : this.CompleteColor;
  }
}
