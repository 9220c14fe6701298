/*
 * Loads Facebook profile pictures by user ID through KFFWWWManager, allowing three downloads at
 * once and keeping up to 100 textures in most-recently-used order. LoadPortrait answers from the
 * cache synchronously, or starts a named coroutine. The coroutine waits for a free slot,
 * downloads, caches the result and calls back with a texture or an error text. GetCachedPortrait
 * moves each hit to index 0 and CachePortrait inserts at index 0, so the tail always holds the
 * least recently used entries, and trimming removes them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace MisaFen
{
    public class LORNETIAFacebookPortraitManager : LORNETIASingleton<LORNETIAFacebookPortraitManager>
    {
        private const int MAX_CONCURRENT_LOADS = 3;
        private const int PORTRAIT_CACHE_SIZE = 100;

        private class LoadPortraitInfo
        {
            public string url;
            public string facebookUserID;   // optional
            public Action<Texture2D, string> callback;
        }

        private class PortraitCacheItem
        {
            public string facebookUserID;
            public Texture2D portrait;
        }

        private int loadCount = 0;
        private List<PortraitCacheItem> portraitCache = new List<PortraitCacheItem>();

        public void LoadPortrait(string facebookUserID, Action<Texture2D, string> callback, bool unloadOldestPortraitIfNecessary = false)
        {
            // A null or empty ID calls back with no texture and no error text.
            if (facebookUserID == null || facebookUserID.Length <= 0)
            {
                if (callback != null) callback(null, null);
                return;
            }

            // A full cache rejects a user not yet cached unless eviction is allowed.
            if (portraitCache.Count >= PORTRAIT_CACHE_SIZE && !unloadOldestPortraitIfNecessary && GetCachedPortrait(facebookUserID) == null)
            {
                if (callback != null) callback(null, "portrait cache is full");
                return;
            }

            // GetCachedPortrait moves a hit to the front of the cache, and on a hit the callback
            // runs before LoadPortrait returns.
            Texture2D portrait = GetCachedPortrait(facebookUserID);
            if (portrait != null)
            {
                if (callback != null) callback(portrait, null);
            }
            else
            {
                LoadPortraitInfo info = new LoadPortraitInfo();
                info.url = "https://graph.facebook.com/" + facebookUserID + "/picture?type=large";
                info.facebookUserID = facebookUserID;
                info.callback = callback;

                // Starting the coroutine by name lets CancelLoad stop every load, running or
                // waiting, with one call.
                StartCoroutine("LoadPortraitCoroutine", info);
            }
        }

        private IEnumerator LoadPortraitCoroutine(LoadPortraitInfo info)
        {
            // loadCount is the only throttle: a fourth load checks again each frame until a slot
            // frees.
            while (loadCount >= MAX_CONCURRENT_LOADS)
            {
                yield return null;
            }

            ++loadCount;

            KFFWWWManager.WWWInfo info2 = KFFWWWManager.Instance.newWWW(info.url);

            yield return KFFWWWManager.Instance.StartCoroutine(KFFWWWManager.Instance.WaitForWWWCoroutine(info2));
            // A null www is reported as the error "timeout".
            if (info2.www == null)
            {
                if (info.callback != null) info.callback(null, "timeout");
            }
            else if (info2.error != null)
            {
                if (info.callback != null) info.callback(null, info2.error);
            }
            else
            {
                // A download that succeeds without a texture still calls back, with null for both
                // arguments, and nothing is cached.
                if (info2.texture != null)
                {
                    CachePortrait(info.facebookUserID, info2.texture);
                }

                if (info.callback != null) info.callback(info2.texture, null);
            }

            // Stopping the coroutine with CancelLoad skips this; CancelLoad resets the slot counter.
            KFFWWWManager.Instance.DestroyWWW(info2);

            --loadCount;
        }

        /// <summary>
        /// Stopped coroutines never call back or release their slot, so the counter is reset here
        /// by hand.
        /// </summary>
        public void CancelLoad()
        {
            StopCoroutine("LoadPortraitCoroutine");
            loadCount = 0;
        }

        private void CachePortrait(string facebookUserID, Texture2D portrait)
        {
            if (GetCachedPortrait(facebookUserID) != null)
            {
                // GetCachedPortrait just moved this user's entry to index 0, which is why index 0
                // is the entry to update.
                portraitCache[0].portrait = portrait;
            }
            else
            {
                PortraitCacheItem item = new PortraitCacheItem();
                item.facebookUserID = facebookUserID;
                item.portrait = portrait;
                portraitCache.Insert(0, item);

                // Trims the least recently used tail: a count of 101 removes the single entry at
                // index 100.
                if (portraitCache.Count > PORTRAIT_CACHE_SIZE)
                {
                    portraitCache.RemoveRange(PORTRAIT_CACHE_SIZE, portraitCache.Count - PORTRAIT_CACHE_SIZE);
                }
            }
        }

        private Texture2D GetCachedPortrait(string facebookUserID)
        {
            // Changing the list inside the foreach is fine only because the loop returns right
            // after the change.
            foreach (PortraitCacheItem item in portraitCache)
            {
                if (item.facebookUserID == facebookUserID)
                {
                    portraitCache.Remove(item);
                    portraitCache.Insert(0, item);
                    return item.portrait;
                }
            }

            return null;
        }

        /// <summary>
        /// Destroys every cached texture, including any that callers still hold from earlier
        /// callbacks.
        /// </summary>
        public void ClearPortraitCache()
        {
            foreach (PortraitCacheItem item in portraitCache)
            {
                if (item.portrait != null)
                {
                    Destroy(item.portrait);
                }
            }

            portraitCache.Clear();
        }
    }
}
