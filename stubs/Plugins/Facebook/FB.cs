// Stand-in for the Facebook SDK for Unity: initializes at once and is never logged in; login and Graph calls answer with an error.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    /// <summary>
    /// There is no Facebook account here: login reports an error and leaves IsLoggedIn false,
    /// and every Graph call reports an error with no data.
    /// </summary>
    public static class FB
    {
        private const string NotLoggedIn = "Not logged in: Facebook is not available.";

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return false; }
        }

        public static void Init(InitDelegate onInitComplete)
        {
            IsInitialized = true;
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            if (callback != null)
            {
                callback(new Result(NotLoggedIn));
            }
        }

        public static void LogOut()
        {
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            if (callback != null)
            {
                callback(new Result(NotLoggedIn));
            }
        }

        private sealed class Result : ILoginResult, IGraphResult
        {
            public Result(string error)
            {
                Error = error;
            }

            public string Error { get; private set; }

            public IDictionary<string, object> ResultDictionary
            {
                get { return null; }
            }
        }
    }

    public interface IResult
    {
        string Error { get; }

        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IGraphResult : IResult
    {
    }

    /// <summary>
    /// The token of the logged-in user; CurrentAccessToken is null, since nobody logs in.
    /// </summary>
    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; private set; }

        public string UserId { get; private set; }

        public string TokenString { get; private set; }
    }
}
