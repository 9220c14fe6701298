using System;
using System.Collections.Generic;
using System.Net;

/// <summary>
/// The game server of the session (Session.Server): the TFServer transport plus the calls that
/// are not ICMP messages (version check, login, blueprint zip, account links, chat grant).
/// Every URL is BaseUrl (the one server address from the settings) plus a path:
///   GET  version         -> { "data": { "android_version", "android_url", "legacy_versions": [ { "version", "url", "expiry" } ] } }
///   POST login           { name, fb_token, platform_id, ad_id, client_version }
///                        -> { "data": { "session", "session_time", "player_id", "is_new", "auth_method",
///                                       "server_time" (Unix ms), "settings": { ... "pnpub", "pnsub" ... },
///                                       "player": { "player_data": { ..., "client_data": "json text" },
///                                                   "syndicate_data": { ... } } } }
///   GET  blueprints.zip  -> zip whose entries are "Blueprints/db_*.json" (404 when the server has none)
///   POST auth/check      { token, login_type } -> { "data": { "is_new", "user_id" } }
///   POST platform_id     { session, device_id, gc_id, gps_id }
///   POST chat/grant      { session, language }
/// </summary>
public class SQServer : TFServer
{
    public enum LoginType
    {
        FACEBOOK = 1,
    }

    public SQServer(string inBaseUrl)
    {
        BaseUrl = inBaseUrl.EndsWith("/") ? inBaseUrl : inBaseUrl + "/";
    }

    /// <summary>
    /// Server address, ending in "/".
    /// </summary>
    public string BaseUrl { get; private set; }

    public void GetVersionInfo(JsonResponseHandler callback)
    {
        GetToJSON(BaseUrl + "version", callback, null);
    }

    public void Login(string name, string fbToken, string platformId, string adId, string clientVersion, JsonResponseHandler callback)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>();
        payload["name"] = name;
        payload["fb_token"] = fbToken;
        payload["platform_id"] = platformId;
        payload["ad_id"] = adId;
        payload["client_version"] = clientVersion;
        PostToJSON(BaseUrl + "login", payload, callback, null);
    }

    public void GetBlueprints(Action<byte[], HttpStatusCode> callback)
    {
        GetBytes(BaseUrl + "blueprints.zip", callback);
    }

    /// <summary>
    /// Asks whether an account is linked to the login token (is_new false: user_id is that account).
    /// </summary>
    public void CheckAuth(string token, LoginType loginType, JsonResponseHandler callback)
    {
        Dictionary<string, object> payload = SessionPayload();
        payload["token"] = token;
        payload["login_type"] = loginType.ToString();
        PostToJSON(BaseUrl + "auth/check", payload, callback, null);
    }

    public void ReportPlatformID(string deviceId, string gameCenterId, string googlePlayId, JsonResponseHandler callback)
    {
        Dictionary<string, object> payload = SessionPayload();
        payload["device_id"] = deviceId;
        payload["gc_id"] = gameCenterId;
        payload["gps_id"] = googlePlayId;
        PostToJSON(BaseUrl + "platform_id", payload, callback, null);
    }

    /// <summary>
    /// Has the server grant this session the global chat channel of the language.
    /// </summary>
    public void UpdateChat(string languageCode, JsonResponseHandler callback)
    {
        Dictionary<string, object> payload = SessionPayload();
        payload["language"] = languageCode;
        PostToJSON(BaseUrl + "chat/grant", payload, callback, null);
    }

    public Dictionary<string, object> SessionPayload()
    {
        Dictionary<string, object> payload = new Dictionary<string, object>();
        payload["session"] = ICMultiplayer.sessionToken;
        return payload;
    }
}
