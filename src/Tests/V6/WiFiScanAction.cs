/*
 * Starts a WiFi scan on the module, waits for it, then logs the scan results. It always reports
 * Ok.
 */
using System.Threading;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.DiagnosticTool.Util;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.V6
{
    internal class WiFiScanAction : TestTreeEntry
    {
        public WiFiScanAction()
            : base(Resources.Test_WifiScan)
        {
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            // The output of this command is discarded. It only starts the scan.
            connection.V6ShellCommand("wpa_cli scan", 2000);
            // Five seconds for the scan to collect results before they are read.
            Thread.Sleep(5000);

            LogLine(connection.V6ShellCommand("wpa_cli scan_results", 2000));

            return TestResult.Ok;
        }
    }
}
