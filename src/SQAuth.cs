using System.Collections.Generic;

/// <summary>
/// Account links of the session (Session.Auth); answers come through the handler on a worker
/// thread, as with every TFServer call:
///   POST auth/facebook             { session, token }  link the Facebook account to this player
///   POST auth/facebook/remap       { session, token }  point the linked account at this player
///   POST auth/facebook/disconnect  { session, token }  remove the link
/// </summary>
public class SQAuth
{
    public void AuthFacebook(Session session, string token, TFServer.JsonResponseHandler callback)
    {
        Post(session, "auth/facebook", token, callback);
    }

    public void RemapAuthFacebook(Session session, string token, TFServer.JsonResponseHandler callback)
    {
        Post(session, "auth/facebook/remap", token, callback);
    }

    public void DisconnectAuthFacebook(Session session, string token, TFServer.JsonResponseHandler callback)
    {
        Post(session, "auth/facebook/disconnect", token, callback);
    }

    private void Post(Session session, string path, string token, TFServer.JsonResponseHandler callback)
    {
        Dictionary<string, object> payload = session.Server.SessionPayload();
        payload["token"] = token;
        session.Server.PostToJSON(session.Server.BaseUrl + path, payload, callback, null);
    }
}
