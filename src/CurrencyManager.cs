/*
 * Sends the player's currency, regeneration timer, currency conversion, rank XP, poster, colour
 * TP, token and daily reward requests to the server through one singleton. Each method builds a
 * TFServerOp from Multiplayer.Multiplayer, passing the current session from SessionManager and the
 * caller's callback. All but two of them register that op with ICMultiplayer.BlockTillMessage
 * under a matching message type and then call Execute. GetCurrency executes without that
 * registration. GetDailyRewards only builds the op and hands it back, so the caller has to execute
 * it.
 */
using System.Collections.Generic;
using MisaFen;
using UnityEngine;

// This script is created to manage available of currencies and some info of the player
public class CurrencyManager : Singleton<CurrencyManager>
{
    public void RefreshCurrency(MessageCallback callback = null)
    {
        TFServerOp op = Multiplayer.Multiplayer.GetAllCurrency(SessionManager.Instance.theSession, callback);
        // The op is registered with BlockTillMessage before Execute, so the registration is in
        // place before the request is sent.
        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_ALL_CURRENCY, null, op);

        op.Execute();
    }

    public void RefreshAllCurrencyRegenerationTimer(MessageCallback callback = null)
    {
        TFServerOp op = Multiplayer.Multiplayer.GetAllCurrencyRegenerationTimers(SessionManager.Instance.theSession, callback);
        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_ALL_CURRENCY_REGEN_TIMERS, null, op);
        op.Execute();
    }

    /// <summary>
    /// Only the named currencies are asked for, unlike RefreshAllCurrencyRegenerationTimer, which
    /// asks for every timer.
    /// </summary>
    public void RefreshCurrencyRegenerationTimer(List<string> _currencyNames, MessageCallback callback = null)
    {
        TFServerOp op = Multiplayer.Multiplayer.GetCurrencyRegenerationTimers(SessionManager.Instance.theSession, _currencyNames, callback);
        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_CURRENCY_REGEN_TIMERS, null, op);
        op.Execute();
    }

    /// <summary>
    /// Wraps the single name in a one-element list and defers to the list overload, so both forms
    /// send the same request.
    /// </summary>
    public void GetCurrency(string currencyName, MessageCallback callback = null)
    {
        List<string> currencyNames = new List<string>();
        currencyNames.Add(currencyName);

        GetCurrency(currencyNames, callback);
    }

    /// <summary>
    /// Unlike the other requests here, this one is executed straight away, with no BlockTillMessage
    /// registration.
    /// </summary>
    public void GetCurrency(List<string> currencyNames, MessageCallback callback = null)
    {
        TFServerOp op = Multiplayer.Multiplayer.GetCurrency(SessionManager.Instance.theSession, currencyNames, callback);
        op.Execute();
    }

    /// <summary>
    /// overrideToAmount defaults to 0 and is passed unchanged to the server op along with the
    /// package id.
    /// </summary>
    public void ConvertCurrency(string packageId, MessageCallback callback = null, int overrideToAmount = 0)
    {
        TFServerOp op = Multiplayer.Multiplayer.ConvertCurrency(SessionManager.Instance.theSession, packageId, callback, overrideToAmount);
        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.CONVERT_CURRENCY, null, op);

        op.Execute();
    }

    public void GetPlayerRankXP(MessageCallback callback = null)
    {
        TFServerOp op = Multiplayer.Multiplayer.GetXP(SessionManager.Instance.theSession, callback);
        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_XP, null, op);

        op.Execute();
    }

    public void GetAllPosters(MessageCallback callback = null)
    {
        TFServerOp op = Multiplayer.Multiplayer.GetAllPosters(SessionManager.Instance.theSession, callback);
        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_ALL_POSTERS, null, op);

        op.Execute();
    }

    public void GetAllColorTP(MessageCallback callback = null)
    {
        TFServerOp op = Multiplayer.Multiplayer.GetAllColorTP(SessionManager.Instance.theSession, callback);
        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_ALL_COLOR_TP, null, op);

        op.Execute();
    }

    public void GetAllTokens(MessageCallback callback = null)
    {
        TFServerOp op = Multiplayer.Multiplayer.GetAllTokens(SessionManager.Instance.theSession, callback);
        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_ALL_TOKENS, null, op);

        op.Execute();
    }

    /// <summary>
    /// Returns the op without calling Execute; nothing is sent until the caller executes it.
    /// </summary>
    public TFServerOp GetDailyRewards(MessageCallback callback = null)
    {
        TFServerOp op = Multiplayer.Multiplayer.GetDailyRewards(SessionManager.Instance.theSession, callback);

        return op;
    }
}
