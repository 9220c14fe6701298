/// <summary>
/// Game-wide enums with no behaviour of their own. Most count from zero, while several fix values
/// to act as bit masks, aliases or negative sentinels. Each member named Count equals the number of
/// members declared before it, so it can bound loops or size arrays.
/// </summary>
public enum RosterControllerType
{
    SS,
    Cam,
    Rope
}

public enum SSLinkCategory
{
    Era,
    Shatter,
    NoLink
}

public enum ScriptTriggerType
{
    None,
    Ability,
    PassiveAbility,
    Countdown,
    Trap,
    Consumable,
    /// <summary>
    /// These are aliases for Ability (1), PassiveAbility (2) and Consumable (5), so ToString may
    /// return either name of a pair.
    /// </summary>
    ACTIVATED = Ability,
    PASSIVE_ENABLED = PassiveAbility,
    CONSUMABLE_ACTIVATED = Consumable
}

public enum SidebarLinkLocation
{
    /// <summary>
    /// Each location is one bit. All is 15, the OR of 1, 2, 4 and 8, so a mask test such as (All
    /// &amp; Map) != 0 holds for every location.
    /// </summary>
    Home = 1,
    Home2 = 2,
    Map = 4,
    Superstar = 8,
    All = 15
}

public enum SidebarLinkType
{
    /// <summary>
    /// None is -1 and the rest count from 0, so All is 4, a plain value and not a mask.
    /// </summary>
    None = -1,
    Offer,
    CashContract,
    RewardedVideo,
    NonOffer,
    All
}

public enum SkinRarity
{
    /// <summary>
    /// Values start at 1, so an uninitialised SkinRarity holds 0, which names no member.
    /// </summary>
    Common = 1,
    Uncommon,
    Rare
}

public enum SkinStackType
{
    Locked,
    New,
    None,
    Unlocked
}

public enum SortType
{
    Alphabetical,
    Amount
}

public enum SortTypeEnum
{
    Talent,
    Level,
    GemFocus,
    Rarity,
    Alphabetical,
    Era,
    Newest,
    MaxLevel,
    CollectionID,
    Trainer,
    Skin,
    WrestlerGroup,
    Favorites,
    InUse,
    HP,
    ATK,
    RCV,
    LCK,
    PWR,
    AGI,
    TEC,
    RES,
    CHT,
    SlotShape,
    WrestlerToRecruit,
    AbilityColor,
    TrainingPoint,
    TrainingPointForMoveUpgrade,
    SellValue,
    /// <summary>
    /// Count is 29, the number of sort keys above it.
    /// </summary>
    Count
}

public enum SpecialMatchModifier
{
    None,
    CPUAbilitiesOnly
}

public enum StackCountType
{
    /// <summary>
    /// Each value is a distinct power of two from 1 to 65536, so stacks combine with OR and are
    /// tested with AND; for example, Stack_Roster | Stack_Loot is 3.
    /// </summary>
    Stack_Roster = 1,
    Stack_Loot = 2,
    Stack_AllianceChat = 4,
    Stack_Missions = 8,
    Stack_Inventory = 16,
    Stack_PVP = 32,
    Stack_MailRewards = 64,
    Stack_MailMessages = 128,
    Stack_DailyGacha = 256,
    Stack_AllianceHelp = 512,
    stack_GlobalChat = 1024,
    stack_FactionFeudChat = 2048,
    Stack_StoreOffer = 4096,
    Stack_Battle = 8192,
    Stack_WarGame = 16384,
    Stack_Invasion = 32768,
    Stack_LTPVE = 65536
}

public enum StaminaType
{
    PVE,
    PVP
}

public enum StampTargetEnum
{
    Ability,
    PinMeter,
    PinCount
}

public enum StoreConfirmMode
{
    OFFER,
    CONVERSION,
    LOOT
}

public enum StoreItemTypeEnum
{
    IAPPurchase,
    Conversion
}

public enum TipsType
{
    Common,
    BeforeFTUE,
    AfterFTUE
}

public enum TokenTileMode
{
    RosterEvoPanel,
    DisplayOnly
}

public enum TutorialPhase
{
    None,
    Awake,
    StartWait,
    StartDelay,
    PreActive,
    Active,
    Done
}

public enum UIAttachBoneType
{
    Puppet_Head,
    Puppet_Spine2,
    Puppet_L_UpArm,
    Puppet_R_UpArm,
    Puppet_L_Hand,
    Puppet_R_Hand,
    Puppet_R_Calf_2BN,
    Puppet_L_Calf_2BN
}

public enum WPAdsPlacementType
{
    /// <summary>
    /// Invalid is 0, and None and unknown alias it, so a default value equals all three.
    /// </summary>
    Invalid,
    Home,
    Map,
    Carousel,
    Store,
    Bulletin,
    Interstitial,
    None = Invalid,
    unknown = Invalid
}

public enum WrestlerCamMode
{
    Default,
    FaceSide,
    Recruit,
    None,
    /// <summary>
    /// Count is 4 and includes None, at 3.
    /// </summary>
    Count
}

public enum WrestlerDisplayStatus
{
    Normal,
    Healing,
    Injured,
    Empty,
    AddInventory,
    Greyedout,
    InFightCard,
    InDefence,
    FeudOppInjured,
    InFactionFeud,
    Count
}

/// <summary>
/// Animator layer per pair of body sizes (own size, then LEFT = smaller or RIGHT = larger
/// opponent); layer 0 is the medium/medium base layer and the last one is not a size layer.
/// </summary>
public enum WrestlerLayerIndex
{
    SIZE_MEDIUM,
    SIZE_SMALL,
    SIZE_SMALL_LEFT,
    SIZE_SMALL_RIGHT,
    SIZE_MEDIUM_LEFT,
    SIZE_MEDIUM_RIGHT,
    SIZE_LARGE_LEFT,
    SIZE_LARGE_RIGHT,
    SIZE_LARGE,
    /// <summary>
    /// UNUSED is 9; the size layers run from 0 to 8.
    /// </summary>
    UNUSED
}

public enum WrestlerSortDisplayType
{
    Stardom,
    Class,
    Eras,
    Talent,
    Level,
    CollectionID,
    Upgrades,
    NewSS,
    /// <summary>
    /// None sits at 8, so Trainer and Skin follow it at 9 and 10, and Count is 11.
    /// </summary>
    None,
    Trainer,
    Skin,
    Count
}

public enum WrestlerStat
{
    HP,
    ATK,
    PWR,
    AGI,
    TEC,
    RES,
    CHT,
    Count,
    /// <summary>
    /// None is -1, so declaring it after Count leaves Count at 7, the number of stats HP to CHT.
    /// </summary>
    None = -1
}

public enum WrestlerTileMode
{
    None,
    RosterMain,
    CustomMoveButton,
    PrepScreenWrestlerSelect,
    OffensiveSS,
    OffensiveSSWrestlerSelect,
    DefensiveSSWrestlerSelect,
    MatchMakingDisplayOnly,
    PostMatchPVP,
    AddInventory,
    RosterFullView,
    RosterInventory,
    RosterInventoryNewSS,
    RosterInventorySecret,
    RosterInventoryGreyedout,
    MapPortrait,
    MoveMain,
    FeudOppSelect,
    TrainerBuild,
    TrainerSelect,
    TrainerPreview,
    GetInLoot,
    PreMatchSelect,
    PreMatchSelectOpponent,
    Default
}

public enum actor_anim_trigger
{
    Actor_Idle,
    Actor_Idle_Loop,
    Actor_BasicFingerPoint,
    Actor_BasicFingerPoint_Idle,
    Actor_ClapFistPump,
    Actor_ClapFistPump_Idle,
    Actor_ClapPoint,
    Actor_ClapPoint_Idle,
    Actor_DoubleFistPump,
    Actor_DoubleFistPump_Idle,
    Actor_DoublePoint,
    Actor_DoublePoint_Idle,
    Actor_Embarrassed,
    Actor_Embarrassed_Idle,
    Actor_Fisticuffs,
    Actor_Fisticuffs_Idle,
    Actor_FistSmack1,
    Actor_FistSmack_Idle1,
    Actor_FistSmack2,
    Actor_FistSmack_Idle2,
    Actor_LaughShrug,
    Actor_LaughShrug_Idle,
    Actor_Point3x_Self,
    Actor_Point3x_Self_Idle1,
    Actor_Point3x_Left,
    Actor_Point3x_Left_Idle2,
    Actor_Point3x_Up,
    Actor_Point3x_Up_Idle3,
    Actor_Point3x_Up1,
    Actor_Point3x_Up4,
    Actor_ShrugAndPoint,
    Actor_ShrugAndPoint_Idle
}

public enum cam_idle_state_position
{
    standing,
    corner,
    ground,
    none
}

public enum exclusion_type
{
    stand,
    corner,
    ground,
    combo
}

public enum idle_state_position
{
    standing_a,
    standing_b,
    corner_a,
    corner_b,
    ground_a,
    ground_b,
    None
}
