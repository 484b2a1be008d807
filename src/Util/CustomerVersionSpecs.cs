using System;
using System.IO;
using System.Xml.Serialization;

namespace OBRELIA.Obdario.DiagnosticTool.Util
{
    /// <summary>
    /// The firmware versions a customer expects for each module type, kept as XML or in the
    /// application settings. XmlSerializer needs the public parameterless constructor and public
    /// get/set properties. Renaming a property changes its XML element name, so files written
    /// earlier no longer fill it.
    /// </summary>
    [Serializable]
    public class CustomerVersionSpecs
    {
        public string HybridTypeVersion { get; set; }
        public string CrashRemote { get; set; }
        public string AccWlan { get; set; }
        public string AccWlanAcc { get; set; }
        public string AccBluetooth { get; set; }
        public string IoController { get; set; }
        public string IpWlan { get; set; }
        public string IpWlanAcc { get; set; }
        public string MatchPortBg { get; set; }
        public string MatchPortBgPro { get; set; }
        public string V6 { get; set; }

        /// <summary>
        /// Throws if the file is missing or its root is not CustomerVersionSpecs. Elements absent
        /// from the file leave their properties null.
        /// </summary>
        public static CustomerVersionSpecs ReadFromFile(string filename)
        {
            var xmlSerializer = new XmlSerializer(typeof (CustomerVersionSpecs));
            using (TextReader tw = new StreamReader(filename))
            {
                return (CustomerVersionSpecs) xmlSerializer.Deserialize(tw);
            }
        }

        /// <summary>
        /// Overwrites an existing file.
        /// </summary>
        public void WriteToFile(string filename)
        {
            var xmlSerializer = new XmlSerializer(typeof (CustomerVersionSpecs));
            TextWriter tw = new StreamWriter(filename);
            xmlSerializer.Serialize(tw, this);
            tw.Close();    
        }

        /// <summary>
        /// Each property maps to one Customer… setting. This method and SaveToAppSettings must list
        /// the same pairs.
        /// </summary>
        public static CustomerVersionSpecs LoadFromAppSettings()
        {
            return new CustomerVersionSpecs()
                {
                    HybridTypeVersion = Properties.Settings.Default.CustomerHybridTypeVersion,
                    CrashRemote = Properties.Settings.Default.CustomerCrashRemoteVersion,
                    AccWlan = Properties.Settings.Default.CustomerAccWlanVersion,
                    AccWlanAcc = Properties.Settings.Default.CustomerAccWlanAccVersion,
                    IoController = Properties.Settings.Default.CustomerIoControllerVersion,
                    IpWlan = Properties.Settings.Default.CustomerIpWlanVersion,
                    IpWlanAcc = Properties.Settings.Default.CustomerIpWlanAccVersion,
                    MatchPortBg = Properties.Settings.Default.CustomerMatchPortBgFirmware,
                    MatchPortBgPro = Properties.Settings.Default.CustomerMatchPortBgProFirmware,
                    AccBluetooth = Properties.Settings.Default.CustomerAccBluetoothVersion,
                    V6 = Properties.Settings.Default.CustomerV6Firmware
                };
        }

        public void SaveToAppSettings()
        {
            var settings = Properties.Settings.Default;
            settings.CustomerHybridTypeVersion = HybridTypeVersion;
            settings.CustomerCrashRemoteVersion = CrashRemote;
            settings.CustomerAccWlanVersion = AccWlan;
            settings.CustomerAccWlanAccVersion = AccWlanAcc;
            settings.CustomerIoControllerVersion = IoController;
            settings.CustomerIpWlanVersion = IpWlan;
            settings.CustomerIpWlanAccVersion = IpWlanAcc;
            settings.CustomerMatchPortBgFirmware = MatchPortBg;
            settings.CustomerMatchPortBgProFirmware = MatchPortBgPro;
            settings.CustomerAccBluetoothVersion = AccBluetooth;
            settings.CustomerV6Firmware = V6;
            // Without Save the changes stay in memory only.
            settings.Save(); 
        }
    }
}
