using System;

/// <summary>
/// A ban as the server reports it: its kind, how long it lasts and why.
/// </summary>
public class BanParameters
{
    public WPPlayerData.BanType UserBanStatus;
    public WPPlayerData.BanStatus UserBanType;
    public DateTime UserBannedUntil;
    public string UserBanReason;
}
