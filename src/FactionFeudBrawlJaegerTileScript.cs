/*
 * Fills one wrestler tile: it shows the boost indicator when an individual boost is active for the
 * wrestler's form in faction-feud mode, and it shows a health bar only when the wrestler is
 * damaged.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FactionFeudBrawlJaegerTileScript : MonoBehaviour
{
    public GameObject boostIndicatorObj;
    public GameObject healthBarObj;
    public Image healthBarFill;

    public void Populate(WrestlerItem wrestler)
    {
        // set boost attributes
        List<BoostData> activeBoosts = DataManager<BoostDataManager, BoostData>.Instance.GetActiveBoosts(wrestler.Form, MatchMode.FF);
        boostIndicatorObj.SetActive(DataManager<BoostDataManager, BoostData>.Instance.IsIndividualBoostActive(activeBoosts));

        // Set health bar
        if (wrestler.GetCurrentHP() < wrestler.HP)
        {
            healthBarFill.fillAmount = Mathf.Clamp01(wrestler.GetCurrentHP() / (float)wrestler.HP);
            healthBarObj.SetActive(true);
        }
        else
        {
            healthBarObj.SetActive(false);
        }
    }
}
