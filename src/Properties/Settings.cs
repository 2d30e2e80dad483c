using System.Configuration;

namespace D07.Client.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// The folder of the .lng files, relative to the executable's folder.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("Languages")]
        public string LanguageDir {
            get { return (string)this["LanguageDir"]; }
        }

        /// <summary>
        /// True until the first language has been chosen and written to language.ini.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool LangNotSet {
            get { return (bool)this["LangNotSet"]; }
            set { this["LangNotSet"] = value; }
        }
    }
}
