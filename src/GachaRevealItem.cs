/*
 * Plain data holder for one reward in the gacha reveal sequence. It holds the reward entry, the
 * animation style, the counter and fill values the animation runs between, flags for the kind of
 * reward, and the activate and promote status shown in the popup. It has only public fields and no
 * logic, so whoever creates it must fill every field the reveal reads.
 */
using MisaFen;

public class GachaRevealItem
{
    // animStyle options
    public enum GacahRevealAnimStyle
    {
        NonCharacterItem,
        BlueprintToCenter,
        DuplicateBlueprintToCorner,
        ShardToCenter,
        ShardToCorner
    }

    public int BlueprintTier = 1;

    // reward entry
    public RewardEntry rewardEntry;

    // animation variables
    public bool isSinglePull;
    public GacahRevealAnimStyle animStyle;
    public bool hideCurrentJaegerDisplay;
    public bool showNewJaegerDisplay;
    public int awarddedValue;
    public int startingCounterValue;
    public int endingCounterValue;
    public int totalCounterValue;
    public float startingFillPercent;
    public float endingFillPercent;

    // reward card attributes
    public CurrencyData awardedCurrency;
    public bool isBlueprint;
    public bool isDuplicateBlueprint;
    public bool isShard;
    public bool isSkin;
    public bool isItem;
    public bool isActivated;
    public WrestlerData currentWrestlerData;
    public int numStars;

    // popup status display variables
    public bool isNowActiavtable;
    public bool isNowPromotable;
    public bool canActivate;
    public bool canPromote;
}
