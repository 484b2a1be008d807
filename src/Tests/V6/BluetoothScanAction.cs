/*
 * Runs two Bluetooth shell commands on the module and logs their output.
 */
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.DiagnosticTool.Util;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.V6
{
    internal class BluetoothScanAction : TestTreeEntry
    {
        public BluetoothScanAction()
            : base(Resources.Test_BluetoothScan)
        {
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            // The long timeout passed to V6ShellCommand gives the scan time to finish. The result
            // is always Ok, whatever the output says.
            LogLine(connection.V6ShellCommand("hciconfig", 150000));
            LogLine(connection.V6ShellCommand("hcitool scan", 150000));

            return TestResult.Ok;
        }
    }
}
