namespace Autodesk.SmartMonkey.Properties
{
    using System.Configuration;

    /// <summary>
    /// The panel's user settings, kept in the user's own configuration file.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings s_default = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return s_default; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool Topmost
        {
            get { return (bool)this["Topmost"]; }
            set { this["Topmost"] = value; }
        }
    }
}
