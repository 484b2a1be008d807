// Stand-in for an Obdario module (hardware): what the module is, as given on the command line.
using System;
using System.Globalization;
using System.Reflection;

namespace ModuleStandIn
{
    /// <summary>
    /// The module the stand-in answers as: "ModuleType Interaction Wireless" (the program's names, for example
    /// "CrashPlusRemote Active V6WiFi"), then "--Field value" for any field below ("--Cable" alone).
    /// </summary>
    public class ModuleOptions
    {
        public string ModuleType = "CrashPlusRemote";
        public string Interaction = "Active";
        public string Wireless = "V6WiFi";

        /// <summary>Where the module listens (its WLAN part, or the serial cable).</summary>
        public string Address = "127.0.0.1";
        public int Port = 10001;

        /// <summary>The connection stands for the serial cable: opening it powers the module up.</summary>
        public bool Cable;

        public string HybridVersion = "MEK-CPR 3.12";
        public uint HybridAddress = 0x1234;
        /// <summary>The hybrid keeps its log in flash instead of the EEPROM.</summary>
        public bool LargeMemory;
        public string IoVersion = "DIO_V1.0.5.A";
        public string Cs3SerialNo = "100234";
        public string Cs3Version = "V2.1.0";
        public string Cs3Date = "2014-06-30";
        public int Cs3Hardware = 3;
        public int Cs3ErrorCode;
        public int Cs3Profile = 2;
        public string IpWlanVersion = "E107IP30";
        /// <summary>The ACC's version line; by default that of an ACC-WLAN, or of an ACC Bluetooth.</summary>
        public string AccVersion;
        public string MatchPortVersion = "V6.6.0.2";
        public string MatchPortProVersion = "7.0.0.3";
        /// <summary>The MatchPort b/g Pro's configuration password, none by default.</summary>
        public string ConfigPassword;
        public string V6Version = "1.0.2.6";
        public string Login = "root";
        public string Password = "";
        /// <summary>The MEKM (server) address of the wireless configuration.</summary>
        public string Server = "127.0.0.1";
        public string Ssid = "MEKM-NET";
        public string BluetoothAddress = "00:1A:7D:DA:71:13";

        public bool IsActive
        {
            get { return Interaction == "Active"; }
        }

        public bool HasCs3
        {
            get { return ModuleType == "CrashPlusRemote"; }
        }

        public bool HasIoController
        {
            get { return HasCs3 || Wireless.StartsWith("V6"); }
        }

        public string AccVersionLine
        {
            get { return AccVersion ?? (Wireless == "Bluetooth" ? "ACC1000 BT V1.10" : "ACC-WLAN V1.05"); }
        }

        public static ModuleOptions Parse(string[] args)
        {
            var options = new ModuleOptions();
            string[] positional = { "ModuleType", "Interaction", "Wireless" };
            int position = 0;
            for (int i = 0; i < args.Length; i++)
            {
                bool named = args[i].StartsWith("--");
                string name = named ? args[i].Substring(2) : position < positional.Length ? positional[position++] : args[i];
                FieldInfo field = typeof(ModuleOptions).GetField(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (field == null)
                    throw new ArgumentException("Unknown option: " + args[i]);
                object value = field.FieldType == typeof(bool) ? true
                    : Convert.ChangeType(named ? args[++i] : args[i], field.FieldType, CultureInfo.InvariantCulture);
                field.SetValue(options, value);
            }
            return options;
        }
    }
}
