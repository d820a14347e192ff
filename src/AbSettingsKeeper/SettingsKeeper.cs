/*
 * Keeps an app's settings as a JSON list of key, section and value entries in settings.json,
 * inside the app-named folder under application data. The file is read once, in the constructor,
 * and rewritten whole after every change. Another instance therefore sees changes only if it is
 * created afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace AbSettingsKeeper
{
    /// <summary>
    /// Keeps the settings of an app in a file in the app's folder under the user's application-data folder
    /// </summary>
    public class SettingsKeeper
    {
        private readonly string file;
        private readonly List<SettingEntry> entries = new List<SettingEntry>();

        public string AppName { get; private set; }

        public SettingsKeeper(string appName)
        {
            AppName = appName;
            file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), appName, "settings.json");
            if (File.Exists(file))
                entries = JsonSerializer.Deserialize<List<SettingEntry>>(File.ReadAllText(file));
        }

        public SettingEntry GetEntry(string key, string section)
        {
            // Key and section must both match; returns the first such entry, or null.
            return entries.Find(e => e.Key == key && e.Section == section);
        }

        public void SetEntry(string key, string section, string value)
        {
            SettingEntry entry = GetEntry(key, section);
            if (entry == null)
            {
                entry = new SettingEntry { Key = key, Section = section };
                entries.Add(entry);
            }
            entry.Value = value;
            Save();
        }

        public void RemoveEntry(string key)
        {
            // Drops the key from every section.
            entries.RemoveAll(e => e.Key == key);
            Save();
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, JsonSerializer.Serialize(entries));
        }
    }
}
