/*
 * Frees memory on request or on a memory-warning message. A coroutine waits until the resource
 * manager has no loads in flight, unloads queued asset bundles when bundles are in use, awaits
 * Resources.UnloadUnusedAssets and then forces a garbage collection. The busy flag brackets that
 * sequence, so a request made while a pass runs does nothing.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;

namespace MisaFen
{
    public class LORNETIAMemoryManager : LORNETIASingleton<LORNETIAMemoryManager>
    {
        // actual memory busy.
        public bool busy
        {
            get;
            private set;
        }


        void Start()
        {
            this.gameObject.name = "LORNETIAMemoryManager";
        }


        void applicationDidReceiveMemoryWarning(string msg)
        {
            // A warning that arrives during a pass is dropped, not queued.
            if (!this.busy)
            {
                UnloadUnusedAssetsAsync();
            }
        }

        #region UnloadUnusedAssetsAsync functions

        public void UnloadUnusedAssetsAsync(string log = null)
        {
            StartCoroutine(UnloadUnusedAssetsCoroutine(log));
        }

        System.Collections.IEnumerator UnloadUnusedAssetsCoroutine(string log)
        {
            if (string.IsNullOrEmpty(log))
            {
                log = "Resources.Unload triggered from LORNETIAMemoryManager";
            }
            else
            {
                log = "Resources.Unload triggered from " + log;
            }

            // check if busy.
            if (!this.busy)
            {
                // mark busy.
                this.busy = true;


                // Polls once per frame until no resource loads remain; if the resource manager has
                // no instance, the wait is skipped.
                while (LORNETIAResourceManager.HasInstance && LORNETIAResourceManager.Instance.currentlyLoadingCount > 0)
                    yield return null;
                if (LORNETIAResourceManager.Instance.IsUsingAssetBundles()) { LORNETIAAssetBundleManager.Instance.UnloadQueuedAssetBundles(); }

                // unload unused.
                AsyncOperation ao = Resources.UnloadUnusedAssets();
                // A null operation is skipped, so GC.Collect still runs in the same frame.
                if (ao != null) {
                    yield return ao;
                }

                GC.Collect();

                // mark done.
                this.busy = false;
            }
        }

        #endregion // UnloadUnusedAssetsAsync functions
    }
}
