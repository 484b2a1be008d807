/*
 * From the enable prompt, pings the MEKM address and succeeds when two "Reply from" lines each
 * arrive within five seconds. A carriage return then stops the ping and the enable prompt is
 * awaited. Without a known address the test fails outright.
 */
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.Hybrid;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.MatchPortBgPro
{
    internal class PingFromMatchPortProTest : TestTreeEntry
    {
        public PingFromMatchPortProTest()
            : base(Properties.Resources.Test_Wifi_PingMekm, false)
        {
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            if (Context.MekmIp == null)
            {
                return new TestResult(TestTreeEntryStatus.Fail, Properties.Resources.Wifi_SkipMekmIpUnknown);
            }

            connection.WriteString("ping " + Context.MekmIp + "\r");
            // Waits past the banner ending in "to exit." so the reply lines are read after it.
            connection.WaitFor("to exit." + "\r\n");
            try
            {
                string response = connection.WaitFor("Reply from", 5000);
                response += connection.WaitFor("Reply from", 5000);
                //Return from ping
                connection.WriteString("\r");
                // Collected into the response so the log shows the replies together with the
                // returning prompt.
                response += connection.WaitFor("(enable)##");
                LogLine(response);
                return new TestResult(TestTreeEntryStatus.Success, Properties.Resources.OK);
            }
            catch (ObdarioIOException)
            {
                //Return from ping
                connection.WriteString("\r");
                // The ping is still stopped with a carriage return, but the enable prompt is not
                // awaited on this path.
                return new TestResult(TestTreeEntryStatus.Fail, Properties.Resources.Wifi_Ping_Exception);
            }
        }
    }
}
