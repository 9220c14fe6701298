/*
 * Gives callers a per-frame time budget: Update stamps a shared static start time each frame, and
 * ShouldYield returns true once real time since that stamp reaches one frame interval, then
 * restarts the stamp.
 */
using UnityEngine;
using System.Timers;
using System.Security.Cryptography;
using Ionic.Zlib;

namespace MisaFen
{
    public class LORNETIACoroutineManager : LORNETIASingleton<LORNETIACoroutineManager> {
        /// <summary>
        /// Negative means no stamp yet, so the first ShouldYield call only records the time and
        /// returns false.
        /// </summary>
        static float timestamp = -1;
        
        /// <summary>
        /// At a target rate of 30, the interval is about 0.033 seconds.
        /// </summary>
        public static float COROUTINE_YIELD_INTERVAL { get { return 1.0f / KFFLODManager.TARGET_FRAME_RATE; } }

        void Update() {
            BeginFrame();
        }

        public void BeginFrame() {
            timestamp = Time.realtimeSinceStartup; 
        }

        public bool ShouldYield() {
            bool ret = false;

            float currentTime = Time.realtimeSinceStartup;
            if (timestamp >= 0) {
                ret = (currentTime - timestamp) >= COROUTINE_YIELD_INTERVAL;

                if (ret) {
                    timestamp = currentTime;
                }
            } else {
                timestamp = currentTime;
            }

            return ret;
        }
	}
}
