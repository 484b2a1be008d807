/*
 * Logs into the module shell.
 */
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.DiagnosticTool.Util;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.V6
{
    internal class LoginAction : TestTreeEntry
    {
        public LoginAction()
            : base(Resources.Test_V6_Login)
        {

        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            // Any exception from V6Login propagates. Returning means Ok.
            connection.V6Login();
            return TestResult.Ok;
        }
    }
}
