using System.Collections.Generic;
using MisaFen;

public partial class ICMultiplayer
{
    #region CashContracts
    /// <summary>
    /// The player's cash contract as the server holds it. Data: the running contract
    /// { contract_id, start_time, last_claimed, bags_claimed }, or null when there is none;
    /// GET_PLAYER_CASH_CONTRACT_INFO adds the contract offers open to the player
    /// { contract_id: { renewal, expires } }.
    /// </summary>
    [CommMessageHandler(ICMPMessageType.GET_PLAYER_CASH_CONTRACT_INFO, ICMPMessageType.START_CASH_CONTRACT, ICMPMessageType.CLAIM_CASH_CONTRACT_REWARDS)]
    protected void ProcessCashContract(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        ICMessageResponse response = GetMessageResponse(message);
        if (response.errorCode < 0)
        {
            LogErrorToConsole(response, message);
            return;
        }

        WPPlayerData playerData = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData;
        Dictionary<string, object> contractDict = dataEnumerator.Current as Dictionary<string, object>;
        if (contractDict == null)
        {
            playerData.CashContract = null;
        }
        else
        {
            WPPlayerData.WPCashContract contract = new WPPlayerData.WPCashContract(TFUtils.LoadString(contractDict, "contract_id"));
            contract.ContractStartTime = TFUtils.LoadUint(contractDict, "start_time", 0U);
            contract.LastTimeClaimed = TFUtils.LoadUint(contractDict, "last_claimed", 0U);
            contract.BagCountAlreadyClaimed = TFUtils.LoadInt(contractDict, "bags_claimed", 0);
            playerData.CashContract = contract;
        }

        if (message == ICMPMessageType.GET_PLAYER_CASH_CONTRACT_INFO && dataEnumerator.MoveNext())
        {
            playerData.ValidCashContractOffers.SyncData((Dictionary<string, object>)dataEnumerator.Current);
        }
    }
    #endregion
}
