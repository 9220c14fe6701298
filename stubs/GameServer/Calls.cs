// Stand-in for the game's server: the table of Multiplayer calls it answers, and the answer to a call it doesn't handle.
using System;
using System.Collections.Generic;

namespace GameServer
{
    /// <summary>
    /// Each handled call by name (the {Call} of mp/{Call}). A call not in the table is answered with
    /// a plain success of its own type without data, and logged "not handled: Call".
    /// </summary>
    public static partial class Calls
    {
        private static readonly Dictionary<string, Action<CallContext>> sHandlers = new Dictionary<string, Action<CallContext>>
        {
            // Player and login load.
            { "SetClientData", SetClientData },
            { "CheckAndSetUniquePlayerName", CheckAndSetUniquePlayerName },
            { "ResetUserFromTutorial", ResetUserFromTutorial },
            { "GetPlayerProfileById", GetPlayerProfileById },
            { "GetXP", GetXP },
            { "GetNotifications", GetNotifications },
            { "AcknowledgeNotifications", AcknowledgeNotifications },
            { "UpdateLastOnline", UpdateLastOnline },
            { "GetAllCurrency", GetAllCurrency },
            { "GetCurrency", GetCurrency },
            { "GetAllCurrencyRegenerationTimers", GetAllCurrencyRegenerationTimers },
            { "GetCurrencyRegenerationTimers", GetCurrencyRegenerationTimers },
            { "GetAllPosters", GetAllPosters },
            { "GetAllTokens", GetAllTokens },
            { "GetAllColorTP", GetAllColorTP },
            { "GetWrestlers", GetWrestlers },
            { "GetPVEProgress", GetPVEProgress },
            // PVE and battle.
            { "StartMatch", StartMatch },
            { "EndMatch", EndMatch },
            { "SimulateMatch", SimulateMatch },
            { "Resurrect", Resurrect },
            { "UseConsumable", UseConsumable },
            { "RefreshPVELimitByHC", RefreshPVELimitByHC },
            // Roster.
            { "UnlockWrestler", UnlockWrestler },
            { "RecruitWrestler", RecruitWrestler },
            { "EvoWrestler", EvoWrestler },
            { "HealWrestler", HealWrestler },
            { "HealWrestlerMax", HealWrestlerMax },
            { "HealWrestlerListMax", HealWrestlerListMax },
            { "SendHealRequest", SendHealRequest },
            { "GetHealRequestData", GetHealRequestData },
            { "GetPIPCount", GetPIPCount },
            { "AcceptHealRequest", AcceptHealRequest },
            { "CharacterUpgradeAbility", CharacterUpgradeAbility },
            { "LevelUpWrestler", LevelUpWrestler },
            { "WrestlerAssignActiveMoves", WrestlerAssignActiveMoves },
            { "UpdateTrainers", UpdateTrainers },
            { "EquipGear", EquipGear },
            { "GearLevelUpgrade", GearLevelUpgrade },
            { "SetSkin", SetSkin },
            { "CurrencyCraft", CurrencyCraft },
            { "ConvertCurrency", ConvertCurrency },
            // Store.
            { "PurchaseItem", PurchaseItem },
            { "VerifyAndAwardPurchase", VerifyAndAwardPurchase },
            { "GetOffers", GetOffers },
            { "StoreOffersState", StoreOffersState },
            { "ResetOffersState", ResetOffersState },
            { "GetGachaDetails", GetGachaDetails },
            { "OpenGacha", OpenGacha },
            { "GetDailyGachaToken", GetDailyGachaToken },
            { "GrabBagPurchasable", GrabBagPurchasable },
            { "GrabBagOpen", GrabBagOpen },
            { "GetPlayerCashContracts", GetPlayerCashContracts },
            { "StartCashContract", StartCashContract },
            { "ClaimCashContractRewards", ClaimCashContractRewards },
            // PVP.
            { "GetTournaments", GetTournaments },
            { "JoinTournament", JoinTournament },
            { "GetPVPData", GetPVPData },
            { "SetPVPData", SetPVPData },
            { "RequestOpponents", RequestOpponents },
            { "MatchStart", MatchStart },
            { "RequestRevenge", RequestRevenge },
            { "GetBattleLog", GetBattleLog },
            { "ClearPVPCooldown", ClearPVPCooldown },
            { "GetUserLeaderboard", GetPvpLeaderboard },
            { "GetGlobalLeaderboard", GetPvpLeaderboard },
            // Mail, daily rewards, rules-based events.
            { "GetMail", GetMail },
            { "ReadMail", ReadMail },
            { "DeleteMail", DeleteMail },
            { "ClaimMailRewards", ClaimMailRewards },
            { "GetDailyRewards", GetDailyRewards },
            { "GetRulesBasedEvents", GetRulesBasedEvents },
            { "GetRulesBasedEventsProgress", GetRulesBasedEventsProgress },
            { "GetRulesBasedEventProgress", GetRulesBasedEventProgress },
            { "ClaimRulesBasedEventMilestoneReward", ClaimRulesBasedEventMilestoneReward },
            // Fight cards.
            { "JoinFightCard", JoinFightCard },
            { "SimulateFightCard", SimulateFightCard },
            // Factions.
            { "GetPlayerAlliance", GetPlayerAlliance },
            { "CreateAlliance", CreateAlliance },
            { "GetAlliance", GetAlliance },
            { "GetOtherAlliances", GetOtherAlliances },
            { "GetOpenAlliances", GetOpenAlliances },
            { "GetAllAlliancesByName", GetAllAlliancesByName },
            { "DoesAllianceExist", DoesAllianceExist },
            { "JoinAlliance", JoinAlliance },
            { "LeaveAlliance", LeaveAlliance },
            { "LeaderLeaveAlliance", LeaveAlliance },
            { "ApplyToAlliance", ApplyToAlliance },
            { "RevokeAllianceApplication", RevokeAllianceApplication },
            { "ApproveAllianceApplication", ApproveAllianceApplication },
            { "RejectAllianceApplication", RejectAllianceApplication },
            { "TransferLeadership", TransferLeadership },
            { "KickAllianceMember", KickAllianceMember },
            { "PromoteAllianceMember", SetMemberRank },
            { "PromoteAllianceMember_V2", SetMemberRank },
            { "DemoteAllianceMember", SetMemberRank },
            { "DemoteAllianceMember_V2", SetMemberRank },
            { "SetAllianceHeadline", SetAllianceText },
            { "SetAllianceDescription", SetAllianceText },
            { "SyndicatePurchaseLogo", SyndicatePurchaseLogo },
            { "SyndicateSendMessage", SyndicateSendMessage },
            { "ReportChat", ReportChat },
            { "GetFactionLeaderboard", GetFactionLeaderboard },
            // Faction feud.
            { "GetFactionFeud", GetFactionFeud },
            { "GetFeudState", GetFeudState },
            { "JoinTeam", JoinTeam },
            { "GetIndividualFeudRosters", GetIndividualFeudRosters },
            { "GetFactionFeudLeaderboard", GetFactionFeudLeaderboard },
            { "GetPreviousFactionFeudLeaderboard", GetFactionFeudLeaderboard },
            { "GetFactionFeudUserLeaderboard", GetFactionFeudUserLeaderboard },
            { "GetPreviousFactionFeudUserLeaderboard", GetFactionFeudUserLeaderboard },
            { "GetTeamData", GetTeamData },
            { "GetPlayerTeamData", GetTeamData },
            { "GetPendingTeamData", GetPendingTeamData },
            { "GetBrawlProgress", GetBrawlProgress },
            { "ClaimOpponent", ClaimOpponent },
            { "ReleaseOpponent", ReleaseOpponent },
            { "EndBrawl", EndBrawl },
        };

        /// <summary>
        /// Answers the call into ctx.Messages.
        /// </summary>
        public static void Dispatch(CallContext ctx)
        {
            Action<CallContext> handler;
            if (sHandlers.TryGetValue(ctx.Call, out handler))
            {
                handler(ctx);
                return;
            }
            Console.WriteLine("not handled: " + ctx.Call);
            if (ctx.Type != MessageType.NONE)
            {
                ctx.Reply();
            }
        }
    }
}
