using System.Collections.Generic;
using System.Globalization;

namespace MisaFen
{
    /// <summary>
    /// Text lookup for the current language. The table is rebuilt from LocalizationDataManager's
    /// rows by Language.ReloadLanguage (after the localization blueprint loads and on a language
    /// switch). A key that is not in the table comes back unchanged.
    /// </summary>
    public static class LORNETIALocalization
    {
        private static Dictionary<string, string> mTable = new Dictionary<string, string>();

        /// <summary>
        /// Text of the key in the current language; "KEY".Get() reads the same.
        /// </summary>
        public static string Get(this string key)
        {
            if (key == null)
            {
                return string.Empty;
            }
            string text;
            if (mTable.TryGetValue(key, out text) && text != null)
            {
                return text;
            }
            return key;
        }

        /// <summary>
        /// The number with thousands separators, e.g. 12345 gives "12,345".
        /// </summary>
        public static string GetFormattedNumber(long number)
        {
            return number.ToString("#,0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Replaces the table with the loaded rows' text in the given language; rows without text
        /// in that language fall back to English.
        /// </summary>
        public static void Load(LanguageCode language)
        {
            Dictionary<string, string> table = new Dictionary<string, string>();
            if (DataManager<LocalizationDataManager, LocalizationData>.HasInstance)
            {
                foreach (LocalizationData row in LocalizationDataManager.Instance.GetDatabase())
                {
                    if (row.ID == null)
                    {
                        continue;
                    }
                    string text = row.GetText(language);
                    if (string.IsNullOrEmpty(text) && language != LanguageCode.EN)
                    {
                        text = row.GetText(LanguageCode.EN);
                    }
                    table[row.ID] = text;
                }
            }
            mTable = table;
        }
    }
}
