/*
 * Loads one language XML file into a name, a culture and a key-to-text map, and looks texts up by
 * key, optionally filling in placeholders.
 */
using System.Collections.Generic;
using System.Xml;

namespace AbFlexTrans
{
    /// <summary>
    /// One language, read from a file like &lt;language name="English [en]" culture="en"&gt;&lt;entry key="..."&gt;text&lt;/entry&gt;&lt;/language&gt;
    /// </summary>
    public class LanguageInfo
    {
        public string LanguageName { get; private set; }
        public string LanguageCultureName { get; private set; }
        public Dictionary<string, string> Entries { get; private set; }

        public LanguageInfo(string file)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(file);
            LanguageName = xmlDoc.DocumentElement.GetAttribute("name");
            LanguageCultureName = xmlDoc.DocumentElement.GetAttribute("culture");
            Entries = new Dictionary<string, string>();
            // Entries anywhere in the document count, and a repeated key keeps the last text.
            foreach (XmlElement entry in xmlDoc.GetElementsByTagName("entry"))
                Entries[entry.GetAttribute("key")] = entry.InnerText;
        }

        public string GetEntry(string key)
        {
            // A missing key gives null.
            return Entries.GetValueOrDefault(key);
        }

        /// <summary>
        /// Returns the entry with {0}, {1}, ... filled in by parameters
        /// </summary>
        public string GetEntryWithParameter(string key, string[] parameters)
        {
            // A missing key makes string.Format throw; for "Hi {0}" with ["Ann"] the result is "Hi
            // Ann".
            return string.Format(GetEntry(key), parameters);
        }
    }
}
