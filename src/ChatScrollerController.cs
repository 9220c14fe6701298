using System;
using EnhancedUI.EnhancedScroller;
using UnityEngine;

/// <summary>
/// The chat list's scroller: shows the chat entries, each row in the prefab of its kind (own or
/// other message, milestone, trainer builds, ...), and, when the list is scrolled to its top, asks
/// its chat channel (loadMore) for older messages; OnLoadStatusChanged tells whether a load is
/// running (the chat screens show a spinner).
/// </summary>
public class ChatScrollerController : MultiViewScrollerController
{
    public const int LOAD_MORE_COUNT = 20;

    /// <summary>
    /// The channel older messages are loaded from; null for none.
    /// </summary>
    public ChatChannelLoadMoreMessages loadMore;

    public event Action<bool> OnLoadStatusChanged;

    /// <summary>
    /// True while ScrollToPosition moves the list (the jump buttons stay hidden then).
    /// </summary>
    public bool autoScrolling;

    /// <summary>
    /// Set by the chat screens while a chat entry's popup is open.
    /// </summary>
    public bool chatPopupShown;

    private bool mLoading;

    public override void Reset(bool doNotGoTop)
    {
        base.Reset(doNotGoTop);
    }

    public void ScrollToPosition(float position)
    {
        if (myScroller == null)
        {
            return;
        }
        autoScrolling = true;
        myScroller.ScrollPosition = position;
        autoScrolling = false;
    }

    /// <summary>
    /// Asks the channel for count messages in the given direction (-1 = older) from timeToken
    /// (-1 = from the newest known).
    /// </summary>
    public void LoadMoreChatMessages(int direction, long timeToken, int count)
    {
        if (loadMore == null || mLoading)
        {
            return;
        }
        SetLoading(true);
        if (!loadMore.LoadMoreChatMessages(direction, timeToken, count, OnLoadMoreDone))
        {
            SetLoading(false);
        }
    }

    private void OnLoadMoreDone(bool success, int direction, int messageCount)
    {
        SetLoading(false);
    }

    private void SetLoading(bool loading)
    {
        mLoading = loading;
        if (OnLoadStatusChanged != null)
        {
            OnLoadStatusChanged(loading);
        }
    }

    private void Update()
    {
        // Scrolled to the top of the list: older messages are fetched.
        if (myScroller != null && loadMore != null && !mLoading && !autoScrolling && data != null && data.Length > 0
            && myScroller.ScrollPosition <= 0f && myScroller.ScrollSize > 0f && loadMore.ShouldLoadMoreChatMessages(-1))
        {
            LoadMoreChatMessages(-1, -1L, LOAD_MORE_COUNT);
        }
    }
}
