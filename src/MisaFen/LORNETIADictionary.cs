using System.Collections.Generic;

namespace MisaFen
{
    /// <summary>
    /// String key-value pairs kept in the order they were set (entries), with a lookup built by
    /// CreateDictionary once all values are in.
    /// </summary>
    public class LORNETIADictionary
    {
        public List<LORNETIADictionaryEntry> entries = new List<LORNETIADictionaryEntry>();
        protected Dictionary<string, string> dictionary = null;

        /// <summary>
        /// Replaces the value of an existing key, or appends a new entry.
        /// </summary>
        public void SetValue(string key, string value)
        {
            LORNETIADictionaryEntry entry = entries.Find(e => e.key == key);
            if (entry == null)
            {
                entry = new LORNETIADictionaryEntry();
                entry.key = key;
                entries.Add(entry);
            }
            entry.value = value;
            if (dictionary != null)
            {
                dictionary[key] = value;
            }
        }

        public void CreateDictionary()
        {
            dictionary = new Dictionary<string, string>();
            foreach (LORNETIADictionaryEntry entry in entries)
            {
                dictionary[entry.key] = entry.value;
            }
        }
    }
}
