using System.Configuration;
using System.Drawing;

namespace AddinExpress.AddIns.xlSmartToolbar
{
    /// <summary>
    /// The user's settings, kept from one session to the next.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Sets each value to itself first: Mono's settings provider saves a value that was never
        /// set as empty, which the next start would read as Color.Empty.
        /// </summary>
        public override void Save()
        {
            foreach (SettingsProperty property in Properties)
                this[property.Name] = this[property.Name];
            base.Save();
        }

        [UserScopedSetting, DefaultSettingValue("Yellow")]
        public Color LastFillColor
        {
            get { return (Color)this["LastFillColor"]; }
            set { this["LastFillColor"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("Red")]
        public Color LastTextColor
        {
            get { return (Color)this["LastTextColor"]; }
            set { this["LastTextColor"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool PaneVisible
        {
            get { return (bool)this["PaneVisible"]; }
            set { this["PaneVisible"] = value; }
        }

        /// <summary>
        /// True once the ribbon has been minimised for the user the first time.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool FristRibbonMinimized
        {
            get { return (bool)this["FristRibbonMinimized"]; }
            set { this["FristRibbonMinimized"] = value; }
        }
    }
}
