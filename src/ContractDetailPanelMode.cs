/// <summary>
/// What the cash contract detail panel shows: the offer to buy or the contract running.
/// </summary>
public enum ContractDetailPanelMode
{
    Buy,
    ShowActiveContract,
}
