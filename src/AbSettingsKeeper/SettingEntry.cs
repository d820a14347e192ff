/*
 * One stored setting: a value under a key within a section.
 */
namespace AbSettingsKeeper
{
    public class SettingEntry
    {
        public string Key { get; set; }
        public string Section { get; set; }
        public string Value { get; set; }
    }
}
