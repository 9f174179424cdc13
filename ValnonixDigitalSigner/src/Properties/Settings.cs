using System.Configuration;

namespace Valnonix.DigitalSigner.Properties
{
    /// <summary>
    /// The CA names that the token and signing checks search for, and the output folder choice
    /// that Preferences keeps for the user.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("CN=Valnonix Test CA 2, O=Valnonix")]
        public string testCA
        {
            get { return (string)this["testCA"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("CN=Valnonix CA 3, O=Valnonix")]
        public string prodCA
        {
            get { return (string)this["prodCA"]; }
        }

        /// <summary>1 asks for a folder, 2 uses a folder beside the source, 3 the custom folder.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("2")]
        public int folderMode
        {
            get { return (int)this["folderMode"]; }
            set { this["folderMode"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string outputFolderPath
        {
            get { return (string)this["outputFolderPath"]; }
            set { this["outputFolderPath"] = value; }
        }
    }
}
