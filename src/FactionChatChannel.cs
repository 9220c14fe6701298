using System;
using System.Collections.Generic;
using MisaFen;

/// <summary>
/// Faction chat: besides the messages it tracks the members' heal requests (AllianceHelp
/// entries), their progress updates and their removals, and tells listeners when a request
/// changes.
/// </summary>
public class FactionChatChannel : ChatChannel
{
    /// <summary>
    /// True from sending a heal request until the server confirms it.
    /// </summary>
    public bool requestingHelp;

    public event Action<AllianceHelpChat> OnAllianceHelpUpdate;

    private readonly List<AllianceHelpRemove> mHelpRemoves = new List<AllianceHelpRemove>();

    /// <summary>
    /// Follows the heal events of the multiplayer hub (the path used before chat carried them).
    /// </summary>
    public void AddEventListeners()
    {
        ICMultiplayer.Instance.onProcessAcceptHeal += OnAcceptHeal;
        ICMultiplayer.Instance.onProcessRemoveHealRequest += OnRemoveHealRequest;
    }

    public void RemoveEventListeners()
    {
        if (ICMultiplayer.HasInstance)
        {
            ICMultiplayer.Instance.onProcessAcceptHeal -= OnAcceptHeal;
            ICMultiplayer.Instance.onProcessRemoveHealRequest -= OnRemoveHealRequest;
        }
    }

    /// <summary>
    /// Adds a heal request that arrived as a server message; false when it is already listed.
    /// </summary>
    public bool AddAllianceHelp(AllianceHelpChat request)
    {
        return AddChatEntry(request);
    }

    /// <summary>
    /// True when the channel holds a later answer (accepted, rejected) or revocation of the
    /// player's join request.
    /// </summary>
    public bool ContainsRequestAcceptedOrRejectedOrRevoked(ChatEntryInfo request)
    {
        foreach (ChatEntryInfo entry in chatEntries)
        {
            bool closing = entry.Type == ChatEntryInfo.EType.RequestAccepted
                || entry.Type == ChatEntryInfo.EType.RequestRejected
                || entry.Type == ChatEntryInfo.EType.RequestRevoked;
            if (closing && entry.UDID == request.UDID && entry.TimeOfSubmission >= request.TimeOfSubmission)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Applies another member's help to the matching request; help given by this player marks
    /// the request as clicked.
    /// </summary>
    public void AddAllianceUpdate(AllianceHelpUpdate update)
    {
        AllianceHelpChat request = FindHelpRequest(update.UDID, update.WrestlerId);
        if (request == null)
        {
            return;
        }
        request.ProgressCurrent = update.ProgressCurrent;
        request.ProgressMax = update.ProgressMax;
        if (update.helperPlayerId == Singleton<SessionManager>.Instance.PlayerID)
        {
            request.SelfClicked = true;
        }
        RaiseHelpUpdate(request);
    }

    public void AddAllianceHelpRemove(AllianceHelpRemove remove)
    {
        if (!mHelpRemoves.Contains(remove))
        {
            mHelpRemoves.Add(remove);
        }
        AllianceHelpChat request = FindHelpRequest(remove.UDID, remove.WrestlerId);
        if (request != null)
        {
            RaiseHelpUpdate(request);
        }
    }

    public bool ContainsAllianceHelpRemove(AllianceHelpChat request)
    {
        return mHelpRemoves.Exists(r => r.UDID == request.UDID && r.WrestlerId == request.WrestlerId);
    }

    /// <summary>
    /// True while this player's own request for the wrestler is open.
    /// </summary>
    public bool HasPendingHelpRequest(string wrestlerId)
    {
        AllianceHelpChat request = FindHelpRequest(Singleton<SessionManager>.Instance.PlayerID, wrestlerId);
        return request != null && !request.IsExpired && !request.IsComplete && !ContainsAllianceHelpRemove(request);
    }

    /// <summary>
    /// Requests of other members this player can still help with.
    /// </summary>
    public int GetActiveHelpEntryCount()
    {
        int count = 0;
        foreach (ChatEntryInfo entry in chatEntries)
        {
            AllianceHelpChat request = entry as AllianceHelpChat;
            if (request != null && request.CanClick && !ContainsAllianceHelpRemove(request))
            {
                count++;
            }
        }
        return count;
    }

    public override void Clear()
    {
        mHelpRemoves.Clear();
        base.Clear();
    }

    /// <summary>
    /// Reads heal requests, updates and removals as their own entry types; an update changes its
    /// request and is not listed itself.
    /// </summary>
    protected override ChatEntryInfo ProcessDeserializedMessage(object deserializedMessage)
    {
        Dictionary<string, object> dict = deserializedMessage as Dictionary<string, object>;
        string type = dict == null ? null : dict.LoadString("Type", string.Empty);
        if (type == ChatEntryInfo.EType.AllianceHelp.ToString())
        {
            return new AllianceHelpChat().Deserialize(dict);
        }
        if (type == ChatEntryInfo.EType.AllianceHelpUpdate.ToString())
        {
            AddAllianceUpdate((AllianceHelpUpdate)new AllianceHelpUpdate().Deserialize(dict));
            return null;
        }
        if (type == ChatEntryInfo.EType.AllianceHelpRemove.ToString())
        {
            AllianceHelpRemove remove = (AllianceHelpRemove)new AllianceHelpRemove().Deserialize(dict);
            AddAllianceHelpRemove(remove);
            return remove;
        }
        return base.ProcessDeserializedMessage(deserializedMessage);
    }

    private void OnAcceptHeal(string playerId, string wrestlerId, string helperPlayerId, DateTime timeSubmission, int progressCurrent, int progressMax)
    {
        AllianceHelpUpdate update = new AllianceHelpUpdate();
        update.UDID = playerId;
        update.WrestlerId = wrestlerId;
        update.helperPlayerId = helperPlayerId;
        update.TimeOfSubmission = timeSubmission;
        update.ProgressCurrent = progressCurrent;
        update.ProgressMax = progressMax;
        AddAllianceUpdate(update);
    }

    private void OnRemoveHealRequest(string playerId, string wrestlerId, DateTime timeSubmission)
    {
        AllianceHelpRemove remove = new AllianceHelpRemove();
        remove.UDID = playerId;
        remove.WrestlerId = wrestlerId;
        remove.TimeOfSubmission = timeSubmission;
        AddAllianceHelpRemove(remove);
    }

    /// <summary>
    /// The newest request of the player for the wrestler.
    /// </summary>
    private AllianceHelpChat FindHelpRequest(string playerId, string wrestlerId)
    {
        for (LinkedListNode<ChatEntryInfo> node = chatEntries.Last; node != null; node = node.Previous)
        {
            AllianceHelpChat request = node.Value as AllianceHelpChat;
            if (request != null && request.UDID == playerId && request.WrestlerId == wrestlerId)
            {
                return request;
            }
        }
        return null;
    }

    private void RaiseHelpUpdate(AllianceHelpChat request)
    {
        if (OnAllianceHelpUpdate != null)
        {
            OnAllianceHelpUpdate(request);
        }
    }
}
