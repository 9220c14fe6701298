// Stand-in for the game's server: the numbers of the client's message types that replies add besides the call's own.
namespace GameServer
{
    /// <summary>
    /// Values of the client's ICMPMessageType enum (src/Enums.cs). A reply's own message takes the
    /// type the request names; these are the other messages a reply carries or the server pushes
    /// over PubNub.
    /// </summary>
    public static class MessageType
    {
        public const int GET_PLAYER_ALLIANCE = 201;
        public const int ADD_ALLIANCE_MEMBER = 222;
        public const int REMOVE_ALLIANCE_MEMBER = 223;
        public const int SET_MEMBER_RANK = 205;
        public const int APPLY_TO_ALLIANCE_RECEIVED = 211;
        public const int APPLICANT_USER_DATA = 243;
        public const int APPROVE_INVITE_TO_ALLIANCE_RECEIVED = 218;
        public const int NONE = 2000;
        public const int NEW_MAIL = 300;
        public const int GET_ACCEPT_HEAL = 4001;
        public const int GET_PIP_COUNT = 4002;
        public const int UPDATE_TEAM = 11100;
        public const int FEUD_MATCH_FOUND = 11050;
        public const int FF_CLAIM_OPPONENT_BROADCAST = 11130;
        public const int FF_RELEASE_OPPONENT_BROADCAST = 11150;
        public const int FF_END_MATCH_BROADCAST = 11250;
        public const int FF_END_BRAWL_BROADCAST = 11230;
        public const int GET_RULES_BASED_EVENTS_PROGRESS = 3401;
        public const int ATTAIN_RULES_BASED_EVENTS_PROGRESS = 3412;
        public const int GRABBAG_OPEN = 6500;
        public const int INVENTORY_UPDATE_PARTIAL = 9000;
    }
}
