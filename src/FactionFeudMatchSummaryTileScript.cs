/*
 * Shows the first player's current and maximum hit points and portrait on a match summary tile.
 * Populate reads current HP from the first player entry and maximum HP from that player's
 * wrestler. It fills the health bar with their ratio and loads the large portrait texture into the
 * image.
 */
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FactionFeudMatchSummaryTileScript : MonoBehaviour
{
    public LORNETIATextMeshProUGUI   val_battle;
    public LORNETIATextMeshProUGUI   val_battlesWon;
    public LORNETIATextMeshProUGUI   val_injuries;
    public LORNETIATextMeshProUGUI   val_5ofAKindBonus;
    public LORNETIATextMeshProUGUI   val_movesBonuns;
    public LORNETIATextMeshProUGUI   val_lootBoxBonus;
    public LORNETIATextMeshProUGUI   val_completeVictory;
    public Image                wrestlerPortrait;
    public Image                healthBar;
    public LORNETIATextMeshProUGUI   val_hitPoints;
    public LORNETIATextMeshProUGUI   val_WarScore;
    public bool                 isVictory = false;
    public GameObject Header_Victory;
    public GameObject Header_Defeat;
    public UITweenController RevealTween;
    
    public void Populate()
    {
        // The cast to int drops any fractional part of the player's HP before it is shown or
        // divided.
        var HP = (int)MisaFen.Singleton<WPGame>.Instance.Players[0].HP;
        
        // Fetch max health 
        
        WrestlerItem thisWrestler = MisaFen.Singleton<WPGame>.Instance.Players[0].Wrestler;
        var maxHP = thisWrestler.HP;
        // Both sides are cast to float so the ratio is fractional: 45 of 60 gives 0.75, which
        // fills three quarters of the bar, and the text reads "45/60".
        var healthPercentage = (float)HP / (float)maxHP;
        healthBar.fillAmount = healthPercentage;
        val_hitPoints.text = HP.ToString() + "/" + maxHP.ToString();
        MisaFen.LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(thisWrestler.PortraitTextureBig, wrestlerPortrait);
    }
}
