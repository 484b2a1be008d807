using System;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.Hybrid;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.V6
{
    internal class PingMekmTest : TestTreeEntry
    {
        public PingMekmTest()
            : base(Resources.Wifi_Ping)
        {
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            if (Context.MekmIp == null)
            {
                return new TestResult(TestTreeEntryStatus.Fail, Resources.Wifi_SkipMekmIpUnknown);
            }

            // Clear first, so the prompt wait below cannot match an old prompt.
            connection.ClearInBuffer();

            // quote the address for the shell
            var quotedMekmIp = "'" + Context.MekmIp.Replace("'", "'\\''") + "'";

            // The log shows the bare address. The shell gets it single-quoted, with each ' written
            // as '\''; a'b becomes 'a'\''b'.
            LogLine("ping -c 3 " + Context.MekmIp);
            connection.WriteString("ping -c 3 " + quotedMekmIp + "\r");

            // Three pings must finish and the prompt return within 20000.
            var response = connection.WaitFor("root@SystemV6:", 20000);
            // response starts with the command we just issued:
            // ping -c 3 192.168.0.85
            // PING 192.168.0.85 (192.168.0.85): 56 data bytes
            // 64 bytes from 192.168.0.85: icmp_seq=0 ttl=64 time=1.357 ms
            // 64 bytes from 192.168.0.85: icmp_seq=1 ttl=64 time=1.205 ms
            // 64 bytes from 192.168.0.85: icmp_seq=2 ttl=64 time=1.227 ms
            // 
            // --- 192.168.0.85 ping statistics ---
            // 3 packets transmitted, 3 packets received, 0% packet loss
            // round-trip min/avg/max = 1.205/1.263/1.357 ms
            // root@SystemV6:

            var pingStart = response.IndexOf("PING ", StringComparison.Ordinal);
            if (pingStart < 0)
            {
                return new TestResult(TestTreeEntryStatus.Fail, Resources.InvalidResponse);
            }

            // cut off everything before the first ping and cut off ...
            // ... the last line (the prompt), detected by finding the last '\r'
            var modifiedResponse = response.Substring(pingStart, response.LastIndexOf("\r", StringComparison.Ordinal) - pingStart);

            // With "PING " at 20 and the last '\r' at 500, the 480 characters between are logged.
            LogLine(modifiedResponse);
            // One reply anywhere in the output is enough, even with packet loss.
            return response.Contains("bytes from") ? new TestResult(TestTreeEntryStatus.Success, Resources.OK)
                                                   : new TestResult(TestTreeEntryStatus.Fail, Resources.Error);
        }
    }
}
