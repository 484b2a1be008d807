/*
 * Initializes the module link, then marks the shared context as initialized for the later hybrid
 * tests. On success it reports the module address.
 */
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.Hybrid
{
    internal class ConnectionInitTest : TestTreeEntry
    {
        public ConnectionInitTest()
            : base(Resources.Test_Hybrid_ConnectionInit)
        {
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            connection.ObdarioInit();
            uint addr = connection.ModuleAddress;
            // This line runs only if ObdarioInit and ModuleAddress did not throw, so the flag is
            // never set after a failed init.
            Context.HybridInited = true;
            // "X4" gives at least four uppercase hex digits, for example 26 becomes "001A".
            return new TestResult(TestTreeEntryStatus.Success, addr.ToString("X4"));
        }
    }
}
