/*
 * Holds three user-scoped settings (a background colour string, a slideshow switch and a
 * random-colour switch), each read and written by name through ApplicationSettingsBase's indexer,
 * with defaults taken from the attributes; Default hands out one shared instance.
 */
using System.Configuration;

namespace myPlayer.Properties
{
    /// <summary>
    /// User settings, saved on exit; setting a value raises PropertyChanged.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that reads and writes from several threads are
        /// locked.
        /// </summary>
        static Settings _default = (Settings)Synchronized(new Settings());
        public static Settings Default
        {
            get { return _default; }
        }

        /// <summary>
        /// The indexer key must match the property name, since settings are looked up by it; the
        /// default string is parsed when no saved value exists.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("#FF000000")]
        public string Background
        {
            get { return (string)this["Background"]; }
            set { this["Background"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool Slideshow
        {
            get { return (bool)this["Slideshow"]; }
            set { this["Slideshow"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool RandomColor
        {
            get { return (bool)this["RandomColor"]; }
            set { this["RandomColor"] = value; }
        }
    }
}
