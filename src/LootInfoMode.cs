/// <summary>
/// What the loot info panel shows: a loot table or a sim (simulated battle) state.
/// </summary>
public enum LootInfoMode
{
    LOOT,
    SIM_AVAILABLE,
    SIM_NOT_AVAILABLE,
    SIM_COMPLETE,
    SIM_RESULT,
}
