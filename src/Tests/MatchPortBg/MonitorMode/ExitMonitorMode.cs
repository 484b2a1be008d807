/*
 * A test step that sends the text QU and a carriage return over the connection, then reports
 * success with the OK text without reading any reply.
 */
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.CrashRemote;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.MatchPortBg.MonitorMode
{
    class ExitMonitorMode : TestTreeEntry
    {
        public ExitMonitorMode()
            : base(Resources.Test_Bg_ExitMonitor, false)
        {
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            connection.WriteString("QU\r");
            return new TestResult(TestTreeEntryStatus.Success, Resources.OK);
        }
    }
}
