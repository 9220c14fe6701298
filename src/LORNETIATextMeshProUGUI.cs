using MisaFen;
using UnityEngine;

namespace TMPro
{
    /// <summary>
    /// TextMeshProUGUI that, like LORNETIAText, localizes its authored text key at play start unless
    /// marked LORNETIATextNotLocalize, and keeps its text upper-case when marked
    /// LORNETIATextAllCaps (at start and on every change).
    /// </summary>
    public class LORNETIATextMeshProUGUI : TextMeshProUGUI
    {
        private bool Caps = false;
        private string mPrevText;

        protected override void Start()
        {
            if (Application.isPlaying)
            {
                // Localizes before upper-casing so the lookup uses the authored text.
                if (GetComponent<LORNETIATextNotLocalize>() == null && !string.IsNullOrEmpty(text))
                {
                    text = LORNETIALocalization.Get(text);
                }

                Caps = GetComponent<LORNETIATextAllCaps>() != null;
                ApplyCaps();
            }
            base.Start();
        }

        private void Update()
        {
            if (Caps && text != mPrevText)
            {
                ApplyCaps();
            }
        }

        private void ApplyCaps()
        {
            if (Caps && text != null)
            {
                text = text.ToUpper();
            }
            mPrevText = text;
        }
    }
}
