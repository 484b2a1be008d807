/*
 * Logs a detail line and releases the controller selected on the IO board connection. Success is
 * reported whenever UnselectController returns without throwing.
 */
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.IoBoard
{
    internal class UnselectControllerAction : TestTreeEntry
    {
        public UnselectControllerAction()
            : base(Resources.Test_Io_UnselectController, false)
        {
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            LogLine(Resources.Test_Io_UnselectController_Detail);
            connection.UnselectController();
            return new TestResult(TestTreeEntryStatus.Success, Resources.OK);
        }
    }
}
