/*
 * Owns the global, faction and faction-feud chat channels as a singleton and indexes them by
 * ChatChannelType. On start it hooks faction events, then polls every frame until PubNub, player
 * data and the player channel are ready before joining global chat once. Faction channels are
 * joined and left together by faction id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MisaFen;

public class ChatChannelManager : Singleton<ChatChannelManager>
{
    /// <summary>
    /// The array order must match ChatChannelType, because GetChannel and the faction casts index
    /// by enum value.
    /// </summary>
    ChatChannel[] channels = new ChatChannel[] { new GlobalChatChannel(), new FactionChatChannel(), new FactionFeudChatChannel() };

    void Start()
    {
        ((FactionChatChannel)channels[(int)ChatChannelType.Faction]).AddEventListeners();

        StartCoroutine(InitialSubscribeToGlobalChat());
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        ((FactionChatChannel)channels[(int)ChatChannelType.Faction]).RemoveEventListeners();
    }

    IEnumerator InitialSubscribeToGlobalChat()
    {
        for (;;)
        {
            // The global channel must also have no name; while it has one, the loop keeps waiting.
            if (PubNubManager.Instance != null &&
                PubNubManager.Instance.Initialized &&
                PlayerInfoScript.HasInstance &&
                PlayerInfoScript.Instance.SaveData != null &&
                PlayerInfoScript.Instance.SaveData.PlayerData != null &&
                PlayerInfoScript.Instance.SaveData.PlayerData.PlayerDataLoaded &&
                ICMultiplayer.Instance.subscribedPlayerChannel &&
                string.IsNullOrEmpty(channels[0].channelName))
            {
                SubscribeToGlobalChat();
                break;
            }
            yield return null;
        }
    }

    public void SubscribeToGlobalChat(int channelIndex = -1)
    {
        string channelName = GlobalChatChannel.PickChannelName(channelIndex);
        // The language code is the text after the first underscore, so "global_en" gives "en";
        // with no underscore, IndexOf returns -1 and the whole name is used.
        string languageCode = channelName.Substring(channelName.IndexOf('_') + 1);

        if (UIManager.Instance.Pubnub_Access_Manager_Active)
        {
            // With the access manager active, the server is sent the language first, and the
            // subscription runs on the main thread in its callback whatever status comes back.
            SessionManager.Instance.theSession.Server.UpdateChat(languageCode, (obj, status) =>
            {
                MainThread.Instance.Call(() =>
                {
                    channels[0].Subscribe(channelName);
                });
            });
        }
        else
        {
            channels[0].Subscribe(channelName);
        }
    }

    public ChatChannel GetChannel(ChatChannelType type)
    {
        return channels[(int)type];
    }

    public void SubscribeToFactionChannels(string factionId)
    {
        channels[1].Subscribe(factionId);
        channels[2].Subscribe(factionId);
    }

    public void UnsubscribeToFactionChannels()
    {
        channels[1].Unsubscribe();
        channels[2].Unsubscribe();
    }

    public bool IsSubscribedToFaction()
    {
        return !string.IsNullOrEmpty(channels[1].channelName);
    }
    public bool IsSubscribedToFactionFeud()
    {
        return !string.IsNullOrEmpty(channels[2].channelName);
    }
    public bool AddAllianceHelp(AllianceHelpChat entry)
    {
        return ((FactionChatChannel)channels[(int)ChatChannelType.Faction]).AddAllianceHelp(entry);
    }

    public void GetUserChatRooms(Action<string> callback)
    {
        PubNubManager.Instance.GetUserChatRooms(callback);
    }
}
