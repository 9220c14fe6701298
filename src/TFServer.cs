using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using MiniJSON;

/// <summary>
/// HTTP client of the game server: JSON in, JSON (or text) out. Requests run on a worker thread
/// and the handler is called there; callers that touch game state move the result to the main
/// loop (TFServerOp queues it through ICMultiplayer, the rest use MainThread.Call).
/// A request that gets no HTTP answer at all (no connection, timeout) reports 408 RequestTimeout
/// with a null body.
/// </summary>
public class TFServer
{
    public delegate void JsonResponseHandler(Dictionary<string, object> data, HttpStatusCode status);

    public delegate void JsonStringHandler(string data, HttpStatusCode status);

    private static readonly HttpClient sClient = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

    public void GetToJSON(string url, JsonResponseHandler callback, object userData)
    {
        Send(HttpMethod.Get, url, null, (text, status) => callback(ParseJson(text), status));
    }

    public void PostToJSON(string url, Dictionary<string, object> payload, JsonResponseHandler callback, object userData)
    {
        Send(HttpMethod.Post, url, payload, (text, status) => callback(ParseJson(text), status));
    }

    public void PostToString(string url, Dictionary<string, object> payload, JsonStringHandler callback, object userData)
    {
        Send(HttpMethod.Post, url, payload, (text, status) => callback(text, status));
    }

    /// <summary>
    /// Raw body of a GET, for binary files (the blueprint zip); null body when there is no answer.
    /// </summary>
    public void GetBytes(string url, Action<byte[], HttpStatusCode> callback)
    {
        Task.Run(async () =>
        {
            byte[] body = null;
            HttpStatusCode status = HttpStatusCode.RequestTimeout;
            try
            {
                using (HttpResponseMessage reply = await sClient.GetAsync(url))
                {
                    status = reply.StatusCode;
                    body = await reply.Content.ReadAsByteArrayAsync();
                }
            }
            catch (Exception)
            {
                body = null;
                status = HttpStatusCode.RequestTimeout;
            }
            callback(body, status);
        });
    }

    private void Send(HttpMethod method, string url, Dictionary<string, object> payload, Action<string, HttpStatusCode> done)
    {
        Task.Run(async () =>
        {
            string text = null;
            HttpStatusCode status = HttpStatusCode.RequestTimeout;
            try
            {
                using (HttpRequestMessage request = new HttpRequestMessage(method, url))
                {
                    if (payload != null)
                    {
                        request.Content = new StringContent(Json.Serialize(payload), Encoding.UTF8, "application/json");
                    }
                    using (HttpResponseMessage reply = await sClient.SendAsync(request))
                    {
                        status = reply.StatusCode;
                        text = await reply.Content.ReadAsStringAsync();
                    }
                }
            }
            catch (Exception)
            {
                text = null;
                status = HttpStatusCode.RequestTimeout;
            }
            done(text, status);
        });
    }

    /// <summary>
    /// A body that is not a JSON object (empty, plain text) becomes { "error": text }, so handlers
    /// still see why the call failed.
    /// </summary>
    private static Dictionary<string, object> ParseJson(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return null;
        }
        Dictionary<string, object> dict = null;
        try
        {
            dict = Json.Deserialize(text) as Dictionary<string, object>;
        }
        catch (Exception)
        {
            dict = null;
        }
        if (dict == null)
        {
            dict = new Dictionary<string, object>();
            dict["error"] = text;
        }
        return dict;
    }
}
