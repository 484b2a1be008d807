/*
 * Sends "exit" three times in a single write and succeeds once the device prints "Exiting command
 * mode"; if that text never arrives, whatever WaitFor throws leaves the test.
 */
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.MatchPortBgPro
{
    internal class ExitMonitorMode : TestTreeEntry
    {
        public ExitMonitorMode()
            : base(Resources.Test_Bg_ExitMonitor, false)
        { }

        public override TestResult Perform(IoControllerConnection connection)
        {
            connection.WriteString("exit\rexit\rexit\r");
            connection.WaitFor("Exiting command mode");
            return new TestResult(TestTreeEntryStatus.Success, Resources.OK);
        }
    }
}
