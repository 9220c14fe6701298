// Stand-in for UnityEngine.WWW, WWWForm and WWWTranscoder: the old web API, over UnityWebRequest.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    /// <summary>Old web request; a coroutine may yield it until it is done.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly UnityWebRequest mRequest;
        private readonly string mFailure;
        private readonly string mUrl;

        public WWW(string url)
        {
            mUrl = url;
            mRequest = UnityWebRequest.Get(url);
            mRequest.SendWebRequest();
        }

        public WWW(string url, WWWForm form)
        {
            mUrl = url;
            mRequest = UnityWebRequest.Post(url, form);
            mRequest.SendWebRequest();
        }

        public WWW(string url, byte[] postData)
            : this(url, postData, (Dictionary<string, string>)null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            mUrl = url;
            string method = postData == null ? UnityWebRequest.kHttpVerbGET : UnityWebRequest.kHttpVerbPOST;
            UploadHandlerRaw up = postData == null ? null : new UploadHandlerRaw(postData);
            if (up != null)
            {
                up.contentType = "application/x-www-form-urlencoded";
            }
            mRequest = new UnityWebRequest(url, method, new DownloadHandlerBuffer(), up);
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> h in headers)
                {
                    mRequest.SetRequestHeader(h.Key, h.Value);
                }
            }
            mRequest.SendWebRequest();
        }

        private WWW(string url, string failure)
        {
            mUrl = url;
            mFailure = failure;
        }

        /// <summary>No bundles exist here: the load fails with an error.</summary>
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            // Version, hash and crc are ignored and nothing is fetched, so every call ends in this
            // error; Unity's method downloads the bundle or loads it from the cache.
            return new WWW(url, "AssetBundle could not be loaded: this build has no asset bundles");
        }

        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
        {
            return LoadFromCacheOrDownload(url, version);
        }

        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash)
        {
            return LoadFromCacheOrDownload(url, 0);
        }

        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc)
        {
            return LoadFromCacheOrDownload(url, 0);
        }

        public static string UnEscapeURL(string s)
        {
            return WWWTranscoder.URLDecode(s);
        }

        public string url
        {
            get { return mUrl; }
        }

        public bool isDone
        {
            get { return mRequest == null || mRequest.isDone; }
        }

        public override bool keepWaiting
        {
            get { return !isDone; }
        }

        public string error
        {
            get
            {
                if (mFailure != null)
                {
                    return mFailure;
                }
                return mRequest.isDone ? mRequest.error : null;
            }
        }

        public string text
        {
            get { return mRequest == null || !mRequest.isDone || mRequest.downloadHandler == null ? string.Empty : mRequest.downloadHandler.text; }
        }

        public byte[] bytes
        {
            get { return mRequest == null || !mRequest.isDone || mRequest.downloadHandler == null ? new byte[0] : (mRequest.downloadHandler.data ?? new byte[0]); }
        }

        public float progress
        {
            // While the request runs this reports a fixed 0.5, unlike Unity's WWW, which reports
            // the actual download progress from 0 to 1.
            get { return isDone ? 1f : 0.5f; }
        }

        public Dictionary<string, string> responseHeaders
        {
            get { return mRequest == null || mRequest.GetResponseHeaders() == null ? new Dictionary<string, string>() : mRequest.GetResponseHeaders(); }
        }

        public AssetBundle assetBundle
        {
            // Always null in this stub; Unity's WWW returns the downloaded AssetBundle here.
            get { return null; }
        }

        public void Dispose()
        {
            if (mRequest != null)
            {
                mRequest.Dispose();
            }
        }
    }

    /// <summary>A POST form, sent url-encoded; nothing in the game adds a field, so its body is empty.</summary>
    public class WWWForm
    {
        public Dictionary<string, string> headers
        {
            get
            {
                Dictionary<string, string> h = new Dictionary<string, string>();
                h["Content-Type"] = "application/x-www-form-urlencoded";
                return h;
            }
        }

        public byte[] data
        {
            // Always an empty body in this stub, unlike Unity's WWWForm, whose data holds the
            // fields added to it, encoded.
            get { return new byte[0]; }
        }
    }

    public static class WWWTranscoder
    {
        public static string URLEncode(string toEncode)
        {
            return Uri.EscapeDataString(toEncode ?? string.Empty).Replace("%20", "+");
        }

        public static string URLDecode(string toDecode)
        {
            return Uri.UnescapeDataString((toDecode ?? string.Empty).Replace("+", " "));
        }
    }
}
