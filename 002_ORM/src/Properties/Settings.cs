using System.Configuration;

namespace SHIELD.Properties
{
    // The program's user settings (saved per user by .NET's LocalFileSettingsProvider).
    // DecFilePaths: comma-separated paths of decrypted temporary files, kept so that they can be
    // deleted later (Utils.deleteIfAnyDecFileLeftAlive).
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string DecFilePaths
        {
            get { return (string)this["DecFilePaths"]; }
            set { this["DecFilePaths"] = value; }
        }
    }
}
