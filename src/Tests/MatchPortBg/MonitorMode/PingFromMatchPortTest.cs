/*
 * Pings the MEKM address from the MatchPort's command prompt. It reads exactly three response
 * lines and keeps the last one containing "Seq", whose final word becomes the result. The address
 * comes from Context.MekmIp, which the config-reading test sets. Without it, the test is skipped
 * with a Warning.
 */
using System;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.Hybrid;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.MatchPortBg.MonitorMode
{
    internal class PingFromMatchPortTest : TestTreeEntry
    {
        public PingFromMatchPortTest()
            : base(Properties.Resources.Test_Wifi_PingMekm, false)
        {
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            if (Context.MekmIp == null)
            {
                return new TestResult(TestTreeEntryStatus.Warning, Properties.Resources.Wifi_SkipMekmIpUnknown);
            }

            const int pingCount = 3;
            var pingCommand = "PI " + Context.MekmIp;
            LogLine(pingCommand);
            connection.WriteString(pingCommand + "\r");
            //Echo command
            connection.WaitFor("PI " + Context.MekmIp + "\r\n");
            string output = null;
            for (var cycle = 0; cycle < pingCount; cycle++)
            {
                var moduleResponse = connection.WaitFor("\r\n");
                // Strips the trailing "\r\n" that WaitFor returned with the line.
                moduleResponse = moduleResponse.Substring(0, moduleResponse.Length - 2);
                if (moduleResponse.Contains("Seq"))
                {
                    // Later matches overwrite earlier ones, so the last "Seq" line of the three
                    // wins.
                    output = moduleResponse;
                }
                LogLine(moduleResponse);
            }
            // A bare carriage return ends the ping; a ResponseTimeoutException while waiting is
            // swallowed and does not change the result.
            connection.WriteString("\r");
            try
            {
                //Reboot test will wait ...
                connection.WaitFor("\r\n");
            }
            catch (ResponseTimeoutException)
            {
                //... but after reboot connection will not answer, so command execution is finished
            }

            if (output != null)
            {
                // Takes the text after the last space; for example, "a b c" gives "c".
                var mekmPing = output.Substring(output.LastIndexOf(" ", StringComparison.Ordinal) + 1);
                return new TestResult(TestTreeEntryStatus.Success, mekmPing);
            }

            // Three lines without "Seq" are reported as a timeout failure.
            return new TestResult(TestTreeEntryStatus.Fail, Properties.Resources.Timeout);
        }
    }
}
