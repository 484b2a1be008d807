/*
 * Restarts the IO controller, waits two seconds, discards whatever arrived meanwhile, then resets
 * over DTR. It reports success whenever none of these calls throws.
 */
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.IoBoard
{
    internal class RestartAction : TestTreeEntry
    {
        public RestartAction() : base(Resources.Test_Io_Restart, true)
        {
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            connection.ResetIoController();
            System.Threading.Thread.Sleep(2000);
            // Cleared after the pause so restart output does not reach the next entry.
            connection.ClearInBuffer();
            connection.DtrReset();
            return new TestResult(TestTreeEntryStatus.Success, null);
        }
    }
}
