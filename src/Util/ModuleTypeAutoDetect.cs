/*
 * Works out which module type sits behind a serial port. Detect opens the port and resets the IO
 * controller. Then, for 9600 and after that 115200 baud, it listens five seconds after a DTR reset
 * for an active controller's banner. The banner picks IP-WLAN, ACC-WLAN or ACC BT; with no banner,
 * a module address query decides whether a basic module is present. Wireless detection then probes
 * in turn for a V6 shell, a MatchPort b/g Pro and a MatchPort b/g, restoring the baud rate and
 * resetting by DTR between probes, while ProgressMessage reports each step.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using log4net;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.Hybrid;
using OBRELIA.Obdario.DiagnosticTool.Properties;

namespace OBRELIA.Obdario.DiagnosticTool.Util
{
    class ModuleTypeAutoDetect
    {
        /// <summary>
        /// Tried in this order; the first rate that yields a result stops the loop.
        /// </summary>
        private readonly int[] _baudRatesToTest = new[] { 9600, 115200 };
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public event EventHandler<ProgressEventArgs> ProgressMessage;

        /// <summary>
        /// Returns null when neither baud rate gives a banner or a module address answer;
        /// exceptions such as the IOException for an ACC-WLAN without MatchPort reach the caller.
        /// </summary>
        public SelectedModuleType Detect(string comPortToTest, string bgProConfigPassword)
        {
            SelectedModuleType result = null;

            var serialPort = new SerialPort(comPortToTest);
            serialPort.Open();

            // The port opened above is handed to the connection, which is disposed when detection
            // ends.
            using (var connection = new IoControllerConnection(serialPort))
            {
                connection.ResetIoController();

                ProgressMessage?.Invoke(this, new ProgressEventArgs { Message = Resources.AutoDetect_IoController });

                foreach (var baudRate in _baudRatesToTest)
                {
                    Log.Info($"Trying system baud rate {baudRate}");
                    serialPort.BaudRate = baudRate;

                    connection.ClearInBuffer();

                    // Does an active controller answer?
                    connection.DtrReset();
                    ProgressMessage?.Invoke(this, new ProgressEventArgs { Message = Resources.AutoDetect_ActiveController });
                    var output = connection.ReadEverythingForInterval(5);

                    // Banners are checked in this order, so output with several markers is classed
                    // by the first match; " CS-III" in an IP-WLAN banner selects CrashCsIII.
                    if (output.Contains("Id:[ IP-WLAN"))
                    {
                        Log.Info("IO controller detected");
                        // Yep, the IP-WLAN. Is it a normal controller or a CS-III?
                        var moduleType = output.Contains(" CS-III") ? ModuleType.CrashCsIII : ModuleType.CrashControl;
                        result = DetectIpWlanSubtype(connection, moduleType, bgProConfigPassword);
                    }
                    else if (output.Contains("ACC-WLAN"))
                    {
                        Log.Info("ACC WLAN detected");
                        result = DetectAccWlanSubtype(connection, bgProConfigPassword);
                    }
                    else if (output.Contains("ACC1000") && output.Contains("BT"))
                    {
                        Log.Info("ACC BT detected");
                        // ACC BT needs both "ACC1000" and "BT" in the output and is not probed
                        // further.
                        result = new SelectedModuleType {ModuleType = ModuleType.CrashPlus, InteractionType = InteractionType.Active, WirelessType = WirelessType.Bluetooth};
                    }
                    else
                    {
                        Log.Info("No active controller detected");

                        // Can we reach any module?
                        try
                        {
                            // With no banner, a module address query checks for a passive module;
                            // a timeout moves on to the next baud rate, and if 115200 also times
                            // out the result stays null.
                            connection.GetModuleAddress();
                        }
                        catch (ResponseTimeoutException)
                        {
                            continue;
                        }

                        var wirelessType = DetectWirelessType(connection, bgProConfigPassword);

                        // A basic module counts as wired only when no wireless probe succeeded;
                        // every branch that sets result ends the baud loop.
                        result = new SelectedModuleType
                            {
                                ModuleType = ModuleType.Basic,
                                InteractionType = wirelessType == WirelessType.None ? InteractionType.Wired : InteractionType.Wireless,
                                WirelessType = wirelessType
                            };
                    }

                    // module detected, no need to try the other baud rates
                    break;
                }

            }

            return result;
        }

        /// <summary>
        /// Requires a MatchPort, so an ACC-WLAN without one raises IOException; RTS is switched
        /// back off in finally even when detection fails.
        /// </summary>
        private SelectedModuleType DetectAccWlanSubtype(IoControllerConnection connection, string bgProConfigPassword)
        {
            // The ACC-WLAN uses RTS for something, so we can't use it ourselves.
            connection.RtsEnable = true;
            WirelessType wirelessType;
            try
            {
                wirelessType = DetectWirelessType(connection, bgProConfigPassword);
            }
            finally
            {
                connection.RtsEnable = false;
            }

            if (wirelessType == WirelessType.None)
            {
                throw new IOException("No MatchPort detected.");
            }

            return new SelectedModuleType
                {
                    ModuleType = ModuleType.CrashPlus, 
                    InteractionType = InteractionType.Active, 
                    WirelessType = wirelessType
                };
        }

        /// <summary>
        /// Routes the connection to the WLAN module for probing and unselects it afterwards, even
        /// when detection throws.
        /// </summary>
        private SelectedModuleType DetectIpWlanSubtype(IoControllerConnection connection, ModuleType mainModuleType, string bgProConfigPassword)
        {
            // Tell the IO-controller to select the wireless module
            connection.SelectController(SelectableController.Wlan);
            SelectedModuleType result;

            try
            {
                WirelessType wirelessType = DetectWirelessType(connection, bgProConfigPassword);

                result = new SelectedModuleType
                    {
                        ModuleType = mainModuleType,
                        InteractionType = InteractionType.Active,
                        WirelessType = wirelessType
                    };
            }
            finally
            {
                connection.UnselectController();
            }

            return result;
        }

        /// <summary>
        /// Probes for V6, MatchPort b/g Pro and MatchPort b/g in that order and returns None if all
        /// fail. Exceptions from each probe, including the password exceptions of the Pro helper,
        /// are logged and only lead to the next probe.
        /// </summary>
        private WirelessType DetectWirelessType(IoControllerConnection connection, string bgProConfigPassword)
        {
            Log.Info("Detecting Wireless type");
            ProgressMessage?.Invoke(this, new ProgressEventArgs { Message = Resources.AutoDetect_WirelessType });

            int previousBaudrate = connection.SerialPort.BaudRate;
            try
            {
                // The V6 shell is probed at 115200 baud; the finally restores the previous rate
                // and resets the module, also on the early returns.
                connection.SerialPort.BaudRate = 115200;

                // This is the easiest way to detect
                connection.V6Login();
                Log.Info("V6 detected, reading configuration");

                string v6Config = connection.V6ShellCommand("cat /etc/v6.conf");
                if (v6Config.Contains("<server>"))
                {
                    return WirelessType.V6WiFi;
                }
                
                if (v6Config.Contains("<Bluetooth>"))
                {
                    return WirelessType.V6Bluetooth;
                }

                // A config with neither "<server>" nor "<Bluetooth>" ends in the catch below and
                // is treated like no V6.
                throw new NotSupportedException();
            }
            catch (Exception ex)
            {
                Log.Info("No V6 module detected", ex);
            }
            finally
            {
                connection.DtrReset();
                connection.SerialPort.BaudRate = previousBaudrate;
            }

            try
            {
                MatchPortBgProHelper.EnterMode(connection, bgProConfigPassword);
                Log.Info("MatchPort b/g Pro detected");
                // The module is reset after a hit, as after the V6 probe.
                connection.DtrReset();
                return WirelessType.MatchPortBgPro;
            }
            catch (Exception)
            {
                Log.Info("No Bg Pro detected");
                // No Bg-Pro.
            }

            try
            {
                MatchPortBgHelper.EnterMode(connection, 'x');
                Log.Info("Matchport b/g detected");
                connection.DtrReset();
                return WirelessType.MatchPortBg;
            }
            catch (Exception)
            {
                Log.Info("No b/g detected");
                // No Bg.
            }

            return WirelessType.None;
        }
    }
}
