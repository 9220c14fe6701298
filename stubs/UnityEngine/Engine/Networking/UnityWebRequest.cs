// Stand-in for UnityEngine.Networking.UnityWebRequest: real HTTP through System.Net.Http, finished on the main loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    /// <summary>An HTTP request. SendWebRequest runs it in the background; results appear on a later frame.</summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress = 0,
            Success = 1,
            ConnectionError = 2,
            ProtocolError = 3,
            DataProcessingError = 4
        }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        private static readonly HttpClient sClient = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true }) { Timeout = Timeout.InfiniteTimeSpan };

        private readonly Dictionary<string, string> mRequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> mResponseHeaders;
        private CancellationTokenSource mCancel;
        private UnityWebRequestAsyncOperation mOperation;
        private bool mStarted;
        private bool mDone;
        private bool mAborted;

        public UnityWebRequest()
        {
            method = kHttpVerbGET;
        }

        public UnityWebRequest(string url) : this()
        {
            this.url = url;
        }

        public UnityWebRequest(string url, string method) : this(url)
        {
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }

        public string method { get; set; }

        /// <summary>Seconds; 0 means no timeout.</summary>
        public int timeout { get; set; }

        public bool chunkedTransfer { get; set; }

        public bool disposeDownloadHandlerOnDispose { get; set; } = true;

        public bool disposeUploadHandlerOnDispose { get; set; } = true;

        public DownloadHandler downloadHandler { get; set; }

        public UploadHandler uploadHandler { get; set; }

        public bool isModifiable
        {
            get { return !mStarted; }
        }

        public bool isDone
        {
            get { return mDone; }
        }

        public Result result { get; private set; }

        public bool isNetworkError
        {
            get { return result == Result.ConnectionError || result == Result.DataProcessingError; }
        }

        public bool isHttpError
        {
            get { return result == Result.ProtocolError; }
        }

        public long responseCode { get; private set; }

        public string error { get; private set; }

        public ulong downloadedBytes { get; private set; }

        // ---- factories ----

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        /// <summary>POST of a string, URL-encoded as application/x-www-form-urlencoded (as Unity does).</summary>
        public static UnityWebRequest Post(string uri, string postData)
        {
            byte[] data = string.IsNullOrEmpty(postData) ? null : Encoding.UTF8.GetBytes(WWWTranscoder.URLEncode(postData));
            UploadHandlerRaw up = new UploadHandlerRaw(data);
            up.contentType = "application/x-www-form-urlencoded";
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), up);
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            UnityWebRequest r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (formData != null)
            {
                byte[] data = formData.data;
                if (data.Length > 0)
                {
                    UploadHandlerRaw up = new UploadHandlerRaw(data);
                    up.contentType = formData.headers["Content-Type"];
                    r.uploadHandler = up;
                }
                foreach (KeyValuePair<string, string> h in formData.headers)
                {
                    if (!string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        r.SetRequestHeader(h.Key, h.Value);
                    }
                }
            }
            return r;
        }

        /// <summary>POST of form fields (application/x-www-form-urlencoded).</summary>
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            string body = formFields == null ? string.Empty : string.Join("&", formFields.Select(kv => WWWTranscoder.URLEncode(kv.Key) + "=" + WWWTranscoder.URLEncode(kv.Value)));
            UploadHandlerRaw up = new UploadHandlerRaw(body.Length == 0 ? null : Encoding.UTF8.GetBytes(body));
            up.contentType = "application/x-www-form-urlencoded";
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), up);
        }

        // ---- headers ----

        public void SetRequestHeader(string name, string value)
        {
            if (mStarted)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; cannot modify headers");
            }
            // A null name fails in the dictionary and an empty name is stored here, while Unity
            // throws ArgumentException for a null or empty name.
            mRequestHeaders[name] = value;
        }

        public string GetRequestHeader(string name)
        {
            string v;
            return mRequestHeaders.TryGetValue(name, out v) ? v : null;
        }

        public Dictionary<string, string> GetResponseHeaders()
        {
            return mResponseHeaders;
        }

        // ---- sending ----

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second call returns the same operation here, while Unity throws
            // InvalidOperationException for a request already sent.
            if (mStarted)
            {
                return mOperation;
            }
            mStarted = true;
            result = Result.InProgress;
            mOperation = new UnityWebRequestAsyncOperation { webRequest = this };
            mCancel = new CancellationTokenSource();
            if (timeout > 0)
            {
                mCancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            }
            HttpRequestMessage msg;
            try
            {
                msg = BuildMessage();
            }
            catch (Exception e)
            {
                FinishWith(Result.ConnectionError, 0, e.Message, null, null);
                return mOperation;
            }
            CancellationToken token = mCancel.Token;
            Task.Run(async () =>
            {
                try
                {
                    using (HttpResponseMessage resp = await sClient.SendAsync(msg, token).ConfigureAwait(false))
                    {
                        byte[] body = await resp.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                        Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Headers.Concat(resp.Content.Headers))
                        {
                            headers[h.Key] = string.Join(", ", h.Value);
                        }
                        int code = (int)resp.StatusCode;
                        bool ok = code < 400;
                        string err = ok ? null : "HTTP/1.1 " + code + " " + resp.ReasonPhrase;
                        Internal.Player.Post(() => FinishWith(ok ? Result.Success : Result.ProtocolError, code, err, body, headers));
                    }
                }
                catch (OperationCanceledException)
                {
                    Internal.Player.Post(() => FinishWith(Result.ConnectionError, 0, mAborted ? "Request aborted" : "Request timeout", null, null));
                }
                catch (Exception e)
                {
                    string err = e is HttpRequestException ? "Cannot connect to destination host" : e.Message;
                    Internal.Player.Post(() => FinishWith(Result.ConnectionError, 0, err, null, null));
                }
            });
            return mOperation;
        }

        [Obsolete("Use SendWebRequest.  It returns a UnityWebRequestAsyncOperation which contains a reference to the WebRequest object.")]
        public AsyncOperation Send()
        {
            return SendWebRequest();
        }

        private HttpRequestMessage BuildMessage()
        {
            HttpRequestMessage msg = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), url);
            byte[] body = uploadHandler != null ? uploadHandler.data : null;
            if (body != null)
            {
                msg.Content = new ByteArrayContent(body);
                string ct = GetRequestHeader("Content-Type") ?? uploadHandler.contentType;
                if (!string.IsNullOrEmpty(ct))
                {
                    msg.Content.Headers.TryAddWithoutValidation("Content-Type", ct);
                }
            }
            foreach (KeyValuePair<string, string> h in mRequestHeaders)
            {
                if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    if (msg.Content == null)
                    {
                        msg.Content = new ByteArrayContent(new byte[0]);
                    }
                    msg.Content.Headers.Remove("Content-Type");
                    msg.Content.Headers.TryAddWithoutValidation("Content-Type", h.Value);
                    continue;
                }
                if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value) && msg.Content != null)
                {
                    msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            }
            msg.Headers.ExpectContinue = false;
            return msg;
        }

        private void FinishWith(Result r, long code, string err, byte[] body, Dictionary<string, string> headers)
        {
            if (mDone)
            {
                return;
            }
            // A success with DownloadHandlerAssetBundle is reported as DataProcessingError here,
            // unlike Unity, which loads the bundle and reports Success.
            if (r == Result.Success && downloadHandler is DownloadHandlerAssetBundle)
            {
                r = Result.DataProcessingError;
                err = "AssetBundle could not be loaded: this build has no asset bundles";
            }
            result = r;
            responseCode = code;
            error = err;
            mResponseHeaders = headers;
            if (body != null)
            {
                // downloadedBytes stays 0 until the whole body has arrived and then jumps to its
                // full length, unlike Unity, where it grows as data comes in.
                downloadedBytes = (ulong)body.Length;
                if (downloadHandler != null)
                {
                    downloadHandler.Receive(body);
                }
            }
            mDone = true;
            mOperation.Complete();
        }

        public void Abort()
        {
            if (mStarted && !mDone && mCancel != null)
            {
                mAborted = true;
                mCancel.Cancel();
            }
        }

        public void Dispose()
        {
            if (mCancel != null && !mDone)
            {
                mCancel.Cancel();
            }
            if (disposeDownloadHandlerOnDispose && downloadHandler != null)
            {
                downloadHandler.Dispose();
            }
            if (disposeUploadHandlerOnDispose && uploadHandler != null)
            {
                uploadHandler.Dispose();
            }
        }
    }

    /// <summary>Receives the response body.</summary>
    public abstract class DownloadHandler : IDisposable
    {
        private byte[] mData;

        public bool isDone { get; private set; }

        public byte[] data
        {
            get { return GetData(); }
        }

        public string text
        {
            get { return GetText(); }
        }

        protected virtual byte[] GetData()
        {
            return mData;
        }

        protected virtual string GetText()
        {
            byte[] d = GetData();
            // Always decodes as UTF-8 here, ignoring any charset in the response Content-Type,
            // unlike Unity, which picks the encoding from that charset.
            return d == null ? string.Empty : Encoding.UTF8.GetString(d);
        }

        /// <summary>Called on the main thread with the whole body.</summary>
        internal virtual void Receive(byte[] body)
        {
            mData = body;
            isDone = true;
        }

        public virtual void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    /// <summary>No bundles exist here: the bundle of a finished request is null.</summary>
    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        /// <summary>
        /// The arguments are ignored here, while Unity uses the crc, version or hash to check and
        /// cache the bundle.
        /// </summary>
        public DownloadHandlerAssetBundle(string url, uint crc)
        {
        }

        public DownloadHandlerAssetBundle(string url, uint version, uint crc)
        {
        }

        public DownloadHandlerAssetBundle(string url, Hash128 hash, uint crc)
        {
        }

        public AssetBundle assetBundle
        {
            // Always null here, unlike Unity, which returns the bundle loaded from the response.
            get { return null; }
        }

        protected override byte[] GetData()
        {
            throw new NotSupportedException("Raw data access is not supported for asset bundles");
        }

        protected override string GetText()
        {
            throw new NotSupportedException("String access is not supported for asset bundles");
        }
    }

    /// <summary>Receives an image; texture is a Texture2D loaded from the bytes.</summary>
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        private Texture2D mTexture;

        public DownloadHandlerTexture()
        {
        }

        /// <summary>
        /// readable is ignored here, while in Unity false keeps the texture's pixels from being
        /// read by scripts.
        /// </summary>
        public DownloadHandlerTexture(bool readable)
        {
        }

        public Texture2D texture
        {
            get
            {
                if (mTexture == null && isDone)
                {
                    mTexture = new Texture2D(2, 2);
                    mTexture.LoadImage(data ?? new byte[0]);
                }
                return mTexture;
            }
        }
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri)
        {
            return GetAssetBundle(uri, 0u);
        }

        public static UnityWebRequest GetAssetBundle(string uri, uint crc)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, crc), null);
        }

        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, version, crc), null);
        }

        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, hash, crc), null);
        }
    }

    /// <summary>Holds the request body.</summary>
    public abstract class UploadHandler : IDisposable
    {
        protected byte[] mData;

        public byte[] data
        {
            get { return mData; }
        }

        public string contentType { get; set; } = "application/octet-stream";

        public float progress
        {
            // Always 0 here, even after the body is sent, unlike Unity, where it rises to 1.
            get { return 0f; }
        }

        public virtual void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            mData = data;
        }
    }
}
