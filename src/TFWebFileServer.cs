/*
 * Sends each request on the thread pool through one shared HttpClient. It always answers through
 * the callback, whether the server replied or the request failed. The three public verbs differ
 * only in method and body. Send fills a TFWebFileResponse with the URI, the caller's user data,
 * the status, the body text and the response headers.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// Plain HTTP file access: GET, PUT (save) and DELETE of one URI, answered through
/// FileCallbackHandler on a worker thread (SQUnityWebFileClient moves it to the main loop).
/// The "decrypt" flag of GetFile has no decoder behind it: the body is handed on as it came.
/// </summary>
public class TFWebFileServer
{
    public delegate void FileCallbackHandler(TFWebFileResponse response);

    /// <summary>
    /// One client serves every request from every thread; the 15-second timeout applies to each
    /// call, and a timeout ends in the catch below.
    /// </summary>
    private static readonly HttpClient sClient = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

    public virtual void GetFile(string uri, WebHeaderCollection headers, bool decrypt, FileCallbackHandler callback, object userData = null)
    {
        Send(HttpMethod.Get, uri, null, headers, callback, userData);
    }

    public virtual void SaveFile(string uri, string contents, WebHeaderCollection headers, FileCallbackHandler callback, object userData = null)
    {
        Send(HttpMethod.Put, uri, contents, headers, callback, userData);
    }

    public virtual void DeleteFile(string uri, WebHeaderCollection headers, FileCallbackHandler callback, object userData = null)
    {
        Send(HttpMethod.Delete, uri, null, headers, callback, userData);
    }

    private void Send(HttpMethod method, string uri, string contents, WebHeaderCollection headers, FileCallbackHandler callback, object userData)
    {
        // The public methods return before the request is sent, so callers must not expect the
        // response to be filled when they return.
        Task.Run(async () =>
        {
            TFWebFileResponse response = new TFWebFileResponse();
            response.URI = uri;
            response.UserData = userData;
            try
            {
                using (HttpRequestMessage request = new HttpRequestMessage(method, uri))
                {
                    // Only SaveFile passes contents, so GET and DELETE carry no body; the body is
                    // sent as UTF-8 text.
                    if (contents != null)
                    {
                        request.Content = new StringContent(contents, Encoding.UTF8);
                    }
                    if (headers != null)
                    {
                        foreach (string key in headers.AllKeys)
                        {
                            // Headers are added without validation, so values that the typed
                            // header parser would reject are still passed on as given.
                            request.Headers.TryAddWithoutValidation(key, headers[key]);
                        }
                    }
                    // SendAsync does not throw for error status codes, so a 404 still arrives with
                    // its status and body; only transport failures and timeouts reach the catch.
                    using (HttpResponseMessage reply = await sClient.SendAsync(request))
                    {
                        response.StatusCode = reply.StatusCode;
                        response.Data = await reply.Content.ReadAsStringAsync();
                        response.headers = new WebHeaderCollection();
                        // Multi-valued headers are flattened with commas, so two Set-Cookie values
                        // a and b become "a,b".
                        foreach (var header in reply.Headers)
                        {
                            response.headers.Add(header.Key, string.Join(",", header.Value));
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Every exception is reported the same way: status 408, no body and NetworkDown
                // set.
                response.StatusCode = HttpStatusCode.RequestTimeout;
                response.Data = null;
                response.NetworkDown = true;
            }
            // The callback runs on success and on failure alike; with no callback the result is
            // dropped.
            if (callback != null)
            {
                callback(response);
            }
        });
    }
}
