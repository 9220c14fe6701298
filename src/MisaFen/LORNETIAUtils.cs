/*
 * Static helpers for setting layers on a hierarchy, finding a camera that renders a layer,
 * choosing low-resolution asset names, reading a remote file's size and combining scale along a
 * parent chain.
 */
using System.IO;
using System.Net;
using UnityEngine;

namespace MisaFen
{
    public class LORNETIAUtils : MonoBehaviour
    {
        /// <summary>
        /// Sets the layer on obj and on every descendant, depth first. A null object is ignored.
        /// </summary>
        public static void SetLayerRecursive(GameObject obj, int l)
        {
            if (obj == null)
            {
                return;
            }

            obj.layer = l;
            foreach (Transform t in obj.transform)
            {
                SetLayerRecursive(t.gameObject, l);
            }
        }

        public static Camera FindCameraForLayer(int layer)
        {
            Object[] cams = FindObjectsOfType(typeof(Camera));
            return FindCameraForLayer(layer, cams);
        }

        public static Camera FindCameraForLayer(int layer, Object[] cameras)
        {
            if (cameras != null)
            {
                // For example, layer 5 gives mask 32. The first camera in array order whose
                // cullingMask contains that bit is returned, or null if none does.
                int layerFlag = 1 << layer;

                for (int i = 0; i < cameras.Length; i++)
                {
                    Camera cam = cameras[i] as Camera;
                    if (cam != null && (cam.cullingMask & layerFlag) == layerFlag)
                    {
                        return cam;
                    }
                }
            }
            return null;
        }

        public static string FixPathForLowRes(string path)
        {
            return FixPathForLowRes(path, KFFLODManager.IsLowEndDevice());
        }

        public static string FixPathForLowRes(string path, bool lowRes)
        {
            string dir = Path.GetDirectoryName(path);
            string name = Path.GetFileName(path);
            // The result is always joined with "/". For example, "UI/Menu.prefab" with lowRes
            // becomes "UI/low_Menu.prefab".
            return dir + "/" + (GetPrefabName(name, lowRes));
        }

        public static string GetPrefabName(string name)
        {
            return GetPrefabName(name, KFFLODManager.IsLowEndDevice());
        }

        public static string GetPrefabName(string name, bool lowRes)
        {
            // The prefix is added only once, so a name that already starts with "low_" comes back
            // unchanged.
            if (lowRes && !name.StartsWith("low_"))
            {
                name = "low_" + name;
            }
            return name;
        }

        /// <summary>
        /// Gets the size of the file by making a Web Request.  This
        /// is blocking and should not be used on the main thread.
        /// </summary>
        /// <returns>The web file size.</returns>
        /// <param name="url">URL to check</param>
        public static bool GetWebFileSize(string url, out int size)
        {
            // Issues a HEAD request and reads Content-Length. A missing or non-integer header, a
            // value beyond int range, or any exception returns false with size 0.
            WebRequest request = WebRequest.Create(url);
            request.Method = "HEAD";

            try
            {
                using (WebResponse response = request.GetResponse())
                {
                    int value;
                    if (int.TryParse(response.Headers.Get("Content-Length"), out value))
                    {
                        size = value;
                        WPAnalyticsManager.Instance.ReportStartupTime("GET_WEB_SIZE : " + url);
                        return true;
                    }
                }
            }
            catch (System.Exception)
            {
            }
            size = 0;
            return false;
        }

        public static Vector3 GetScale(Transform t)
        {
            Vector3 scale = Vector3.one;

            // Multiplies the local scales component by component up to the root. For example, a
            // parent at (2,2,2) and a child at (0.5,1,3) give (1,2,6).
            while (t != null)
            {
                Vector3 localScale = t.localScale;
                scale.x *= localScale.x;
                scale.y *= localScale.y;
                scale.z *= localScale.z;
                t = t.parent;
            }

            return scale;
        }
    }
}
