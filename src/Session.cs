using System.Collections.Generic;
using MisaFen;

/// <summary>
/// One connection to the game server, from login on: the player, the server, the account links
/// and the settings the login returned. SessionManager owns it; a reload starts a new one.
/// </summary>
public class Session
{
    private Dictionary<string, object> mServerSettings;

    public Session(SQServer inServer)
    {
        Server = inServer;
        Auth = new SQAuth();
    }

    public SQServer Server { get; private set; }

    public SQAuth Auth { get; private set; }

    /// <summary>
    /// Null until the login has been answered.
    /// </summary>
    public Data.Player ThePlayer { get; private set; }

    /// <summary>
    /// How the server identified the player at login ("fb" when through Facebook).
    /// </summary>
    public string authMethod { get; private set; }

    /// <summary>
    /// Takes the login reply's data: player, auth method and settings.
    /// </summary>
    public void SetLogin(Data.Player player, string inAuthMethod, Dictionary<string, object> settings)
    {
        ThePlayer = player;
        authMethod = inAuthMethod;
        mServerSettings = settings;
    }

    public bool IsServerSettingsLoaded()
    {
        return mServerSettings != null;
    }

    /// <summary>
    /// Settings sent with the login (chat keys "pnpub"/"pnsub" among them); null before.
    /// </summary>
    public Dictionary<string, object> GetServerSettings()
    {
        return mServerSettings;
    }

    /// <summary>
    /// Restarts the game from its first scene; the reload scene tears this session down.
    /// </summary>
    public void ReloadGame()
    {
        SceneFlowManager.Instance.ReLoadStartupScene();
    }
}
