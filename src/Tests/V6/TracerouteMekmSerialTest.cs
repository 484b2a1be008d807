/*
 * Runs traceroute to Context.MekmIp through the module's serial shell and logs the part of the
 * output after the command echo. MekmIp must already be set, for example by ReadConfigTest.
 */
using System;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.Hybrid;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.V6
{
    internal class TracerouteMekmSerialTest : TestTreeEntry
    {
        public TracerouteMekmSerialTest()
            : base(Resources.Wifi_Tracert)
        {
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            // Without an address from an earlier config read, the test fails at once and sends
            // nothing.
            if (Context.MekmIp == null)
            {
                return new TestResult(TestTreeEntryStatus.Fail, Resources.Wifi_SkipMekmIpUnknown);
            }

            // Clearing first keeps old shell output out of the response that is parsed below.
            connection.ClearInBuffer();

            // quote the address for the shell
            var quotedMekmIp = "'" + Context.MekmIp.Replace("'", "'\\''") + "'";
            // The address is wrapped in single quotes, and each embedded quote becomes '\'' so it
            // cannot end the quoting; for example a'b becomes 'a'\''b'. Per traceroute's options,
            // -q2 sends two probes per hop and -m5 stops after five hops.
            connection.WriteString("traceroute " + quotedMekmIp + " -q2 -m5\r");

            // Waits for the shell prompt to come back, with a long timeout so all five hops can
            // finish.
            var response = connection.WaitFor("root@SystemV6:", 65000);
            // response starts with the command we just issued:
            // traceroute 192.168.0.85 -q2 -m5
            //
            // traceroute to 192.168.0.85 (192.168.0.85), 5 hops max, 38 byte packets
            //  1  192.168.0.85 (192.168.0.85)  0.206 ms  1.625 ms
            // root@SystemV6:

            var tracertStart = response.IndexOf("traceroute to", StringComparison.Ordinal);
            // Without the "traceroute to" header the whole raw response is logged for diagnosis.
            if (tracertStart < 0)
            { // traceroute didn't returned the needed response
                LogLine(response);
                return new TestResult(TestTreeEntryStatus.Fail, Resources.InvalidResponse);
            }

            // Keeps the text from the header up to the last prompt, so the command echo and the
            // trailing prompt are left out.
            var modifiedResponse = response.Substring(tracertStart, response.LastIndexOf("root@SystemV6:", StringComparison.Ordinal) - tracertStart);

            LogLine(modifiedResponse);

            // Success only means traceroute produced output, not that the target was reached.
            return new TestResult(TestTreeEntryStatus.Success, Resources.OK);
        }
    }
}
