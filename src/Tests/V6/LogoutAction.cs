using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.Hybrid;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.V6
{
    internal class LogoutAction : TestTreeEntry
    {
        public LogoutAction()
            : base(Resources.Test_V6_Logout)
        {
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            connection.WriteByte(0x03); // Ctrl+C (cancel current command)
            connection.WriteByte(0x04); // Ctrl+D (exit)

            // Gives the shell time to act on the control bytes before the fallback exit. No answer
            // is awaited, and the step always reports success.
            System.Threading.Thread.Sleep(100);

            // the above does not work all the time, so sometimes ...
            // ... additionally a write to exit
            connection.WriteString("exit\r");

            return new TestResult(TestTreeEntryStatus.Success, Resources.OK);
        }
    }
}
