using MisaFen;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Gem Modifier icon component.
/// </summary>
public class PZGameGemModifierIcon : MonoBehaviour
{
    public Image modifierIcon;

    /// <summary>
    /// Sets the sprite.
    /// </summary>
    /// <param name="sprite">Sprite.</param>
    public void SetSprite(Sprite sprite)
    {
        if (modifierIcon != null)
        {
            modifierIcon.sprite = sprite;
        }
    }


    /// <summary>
    /// Sets the sprite.
    /// </summary>
    /// <param name="ability">AbilityData that contains the sprite name.</param>
    public void SetSprite(AbilityData ability)
    {
        // An empty texture name leaves the icon unchanged, neither hidden nor cleared.
        if (!string.IsNullOrEmpty(ability.MoveCardIconTexture))
        {
            modifierIcon.gameObject.SetActive(true);
            modifierIcon.sprite =
                (Sprite) LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(ability.MoveCardIconTexture,
                    typeof(Sprite));
        }
    }
}
