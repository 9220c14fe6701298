using System.Collections.Generic;
using UnityEngine;

namespace MisaFen
{
    /// <summary>
    /// Helpers for Facebook Graph API calls: profile picture queries and error logging.
    /// </summary>
    public static class FBUtil
    {
        /// <summary>
        /// Graph API path of a user's profile picture in the given size. With redirect=false the
        /// answer is JSON holding the picture URL (see DeserializePictureURLObject), not the image.
        /// </summary>
        public static string GetPictureURL(string facebookID, int? width = null, int? height = null, string type = null)
        {
            string query = "redirect=false";
            if (width.HasValue)
            {
                query += "&width=" + width.Value;
            }
            if (height.HasValue)
            {
                query += "&height=" + height.Value;
            }
            if (type != null)
            {
                query += "&type=" + type;
            }
            return "/" + facebookID + "/picture?" + query;
        }

        /// <summary>
        /// The picture URL from the answer to a GetPictureURL query ({"data": {"url": ...}}), or
        /// null when the answer holds none.
        /// </summary>
        public static string DeserializePictureURLObject(IDictionary<string, object> pictureResult)
        {
            object data;
            if (pictureResult == null || !pictureResult.TryGetValue("data", out data))
            {
                return null;
            }
            IDictionary<string, object> dataDict = data as IDictionary<string, object>;
            object url;
            if (dataDict == null || !dataDict.TryGetValue("url", out url))
            {
                return null;
            }
            return url as string;
        }

        public static void LogError(string error)
        {
            Debug.LogError("Facebook error: " + error);
        }
    }
}
