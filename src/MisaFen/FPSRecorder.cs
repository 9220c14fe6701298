using UnityEngine;

namespace MisaFen
{
    /// <summary>
    /// Counts frames and their time; RecordAndReset (called on each scene change) logs the
    /// average frame rate since the last call and starts a new period.
    /// </summary>
    public class FPSRecorder : Singleton<FPSRecorder>
    {
        private int mFrames = 0;
        private float mSeconds = 0f;

        void Update()
        {
            mFrames++;
            mSeconds += Time.unscaledDeltaTime;
        }

        public void RecordAndReset()
        {
            if (mFrames > 0 && mSeconds > 0f)
            {
                Debug.Log("FPSRecorder: " + (mFrames / mSeconds).ToString("0.0") + " fps over " + mFrames + " frames");
            }
            mFrames = 0;
            mSeconds = 0f;
        }
    }
}
