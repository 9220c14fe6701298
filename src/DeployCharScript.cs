/*
 * Shows one character in the deploy popup. Populate stores the player state, sets every portrait
 * and the health bar, and plays the active or eliminated tween. A click hands this component to
 * the deploy popup as the selected character.
 */
using UnityEngine;
using UnityEngine.UI;
using MisaFen;

public class DeployCharScript : MonoBehaviour
{
    public Image[] charPortraits;
    public Image healthFill;
    public UITweenController eliminatedStateTween;
    public UITweenController activeStateTween;
    public UITweenController selectTween;
    public UITweenController deselectTween;

    public PlayerState player { get; private set; }
    public bool isDeployed { get; private set; } = false;
    
    public void Populate(PlayerState playerState, bool isDeployed)
    {
        player = playerState;
        this.isDeployed = isDeployed;
        var sprite = Singleton<SharedSpritesHolder>.Instance.GetWrestlerPortrait(player.Wrestler);
        
        foreach (var icon in charPortraits)
        {
            if (icon != null)
            {
                icon.sprite = sprite;
            }
        }

        // Both values are truncated to whole numbers before dividing, e.g. HP 45.7 of 100 fills
        // 0.45.
        float healthScalar = (float)(int)player.HP / (int)player.MaxHP;
        
        if (healthFill != null)
            healthFill.fillAmount = healthScalar;
        if (isDeployed && activeStateTween != null)
            activeStateTween.Play();
        // An eliminated character that is also deployed gets both tweens, the active one first.
        if (player.Eliminated &&  eliminatedStateTween != null)
            eliminatedStateTween.Play();
    }

    public void ShowSelected(bool isSelected = true)
    {
        if (isSelected)
        {
            if (selectTween != null)
                selectTween.Play();
        }
        else
        {
            if (deselectTween != null)
                deselectTween.Play();
        }
    }

    public void OnClickThis()
    {
        DeployPopupController deployCtrl = Singleton<UIManager>.Instance.GetScreen<DeployPopupController>();
        deployCtrl.SetSelectedCharacter(this);
    }
}
