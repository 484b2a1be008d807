using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.Hybrid;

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
            ((HybridConnection)connection).ObdarioInit();
            uint addr = ((HybridConnection)connection).ModuleAddress;
            Context.HybridInited = true;
            return new TestResult(TestTreeEntryStatus.Success, addr.ToString("X4"));
        }
    }
}
