using UnityEngine;

/// <summary>
/// One thing a superstar gains at the next rarity, shown with its icon in the promote sequence.
/// </summary>
public class EnhanceInfo
{
    /// <summary>
    /// Kind of gain; the value indexes SharedSpritesHolder.SSEnhanceIcons.
    /// </summary>
    public enum InfoType
    {
        UpTalent,
        UpHealth,
        NewMove,
        NewTrainerSkill,
    }

    public InfoType Type;
    public Sprite IconSprite;

    /// <summary>
    /// For NewTrainerSkill: the number shown on the icon.
    /// </summary>
    public int BadgeCount;
}
