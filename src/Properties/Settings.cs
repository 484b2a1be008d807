/*
 * Holds the program's per-user settings on top of ApplicationSettingsBase: reference firmware and
 * version strings, the last serial port and module type, the test window's size and splitter
 * position, a language override and a V6 login. Callers reach every value through the one instance
 * from Default, and each property reads and writes the base indexer under its own name. Each
 * default comes from its DefaultSettingValue text and is converted to the property's type, so
 * "900" becomes a double and "False" a bool.
 */
using System.Configuration;

namespace OBRELIA.Obdario.DiagnosticTool.Properties
{
    /// <summary>
    /// The user settings of the program: the reference versions, the last used module type and port,
    /// the test window's layout, the language override and the V6 login.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that access to its properties is synchronized across
        /// threads, and this single wrapper is what Default hands out, so every reader and writer
        /// shares the same values.
        /// </summary>
        private static readonly Settings DefaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return DefaultInstance; }
        }

        /// <summary>
        /// The indexer key must equal the property name, because ApplicationSettingsBase finds the
        /// setting by that name and throws when none matches; the same holds for every property
        /// below.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CustomerHybridTypeVersion
        {
            get { return (string)this["CustomerHybridTypeVersion"]; }
            set { this["CustomerHybridTypeVersion"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CustomerCrashRemoteVersion
        {
            get { return (string)this["CustomerCrashRemoteVersion"]; }
            set { this["CustomerCrashRemoteVersion"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CustomerAccWlanVersion
        {
            get { return (string)this["CustomerAccWlanVersion"]; }
            set { this["CustomerAccWlanVersion"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CustomerAccWlanAccVersion
        {
            get { return (string)this["CustomerAccWlanAccVersion"]; }
            set { this["CustomerAccWlanAccVersion"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CustomerIoControllerVersion
        {
            get { return (string)this["CustomerIoControllerVersion"]; }
            set { this["CustomerIoControllerVersion"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CustomerIpWlanVersion
        {
            get { return (string)this["CustomerIpWlanVersion"]; }
            set { this["CustomerIpWlanVersion"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CustomerIpWlanAccVersion
        {
            get { return (string)this["CustomerIpWlanAccVersion"]; }
            set { this["CustomerIpWlanAccVersion"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CustomerMatchPortBgFirmware
        {
            get { return (string)this["CustomerMatchPortBgFirmware"]; }
            set { this["CustomerMatchPortBgFirmware"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CustomerMatchPortBgProFirmware
        {
            get { return (string)this["CustomerMatchPortBgProFirmware"]; }
            set { this["CustomerMatchPortBgProFirmware"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CustomerAccBluetoothVersion
        {
            get { return (string)this["CustomerAccBluetoothVersion"]; }
            set { this["CustomerAccBluetoothVersion"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CustomerV6Firmware
        {
            get { return (string)this["CustomerV6Firmware"]; }
            set { this["CustomerV6Firmware"] = value; }
        }

        /// <summary>
        /// The port string is stored as given and is not checked here against the ports that exist.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastSerialPort
        {
            get { return (string)this["LastSerialPort"]; }
            set { this["LastSerialPort"] = value; }
        }

        /// <summary>
        /// App.LoadLastModuleType parses this and the next two settings with Enum.TryParse; if any
        /// one of the three fails to parse, it returns null and no module type is selected at
        /// start.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastModuleType
        {
            get { return (string)this["LastModuleType"]; }
            set { this["LastModuleType"] = value; }
        }

        /// <summary>
        /// Read only together with LastModuleType and LastWirelessType, so a value here has no
        /// effect on startup unless the other two parse as well.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastRemoteInteractionType
        {
            get { return (string)this["LastRemoteInteractionType"]; }
            set { this["LastRemoteInteractionType"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastWirelessType
        {
            get { return (string)this["LastWirelessType"]; }
            set { this["LastWirelessType"] = value; }
        }

        /// <summary>
        /// The default text "False" is converted to the bool false, so this setting reads false
        /// until a value is stored.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ContinueTestWithoutModule
        {
            get { return (bool)this["ContinueTestWithoutModule"]; }
            set { this["ContinueTestWithoutModule"] = value; }
        }

        /// <summary>
        /// Width, height and splitter position are stored as doubles with defaults of 900, 600 and
        /// 300, which are used until other values are stored.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("900")]
        public double TestWindow_Width
        {
            get { return (double)this["TestWindow_Width"]; }
            set { this["TestWindow_Width"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("600")]
        public double TestWindow_Height
        {
            get { return (double)this["TestWindow_Height"]; }
            set { this["TestWindow_Height"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("300")]
        public double TestWindow_SplitterPos
        {
            get { return (double)this["TestWindow_SplitterPos"]; }
            set { this["TestWindow_SplitterPos"] = value; }
        }

        /// <summary>
        /// Defaults to an empty string, and nothing in this class interprets the text.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LanguageOverride
        {
            get { return (string)this["LanguageOverride"]; }
            set { this["LanguageOverride"] = value; }
        }

        /// <summary>
        /// Unlike the other strings, this one has a default that is not empty: "root".
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("root")]
        public string V6Login
        {
            get { return (string)this["V6Login"]; }
            set { this["V6Login"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string V6Password
        {
            get { return (string)this["V6Password"]; }
            set { this["V6Password"] = value; }
        }
    }
}
