using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.WiFi
{
    /// <summary>
    /// Pings the host three times. All three answered gives Success with the mean round-trip time,
    /// some answered gives Warning, and none answered gives Fail and aborts the run.
    /// </summary>
    class PingTest : TestTreeEntry
    {
        private readonly string _hostNameOrAddress;

        public PingTest(string hostNameOrAddress)
            : base(Resources.Wifi_Ping, false)
        {
            _hostNameOrAddress = hostNameOrAddress;
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            const int numberOfTries = 3;
            var pingTimes = new List<long>();
            var pingSender = new Ping();
            for (int i = 0; i < numberOfTries; i++)
            {
                PingReply reply;
                try
                {
                    // An exception aborts the whole run at once, without trying the remaining
                    // pings.
                    reply = pingSender.Send(_hostNameOrAddress);
                }
                catch (Exception)
                {
                    Context.Abort();
                    return new TestResult(TestTreeEntryStatus.Fail, Resources.Wifi_Ping_Exception);
                }
                
                switch (reply.Status)
                {
                    case IPStatus.Success:
                        LogLine(string.Format(Resources.Wifi_Ping_Ms, reply.RoundtripTime));
                        pingTimes.Add(reply.RoundtripTime);
                        break;
                    case IPStatus.DestinationHostUnreachable:
                        LogLine(Resources.Wifi_Ping_DestinationUnreachable);
                        break;
                    default:
                        LogLine(reply.Status.ToString());
                        break;
                }
            }

            if (pingTimes.Count == numberOfTries)
                return new TestResult(TestTreeEntryStatus.Success, string.Format(Resources.Wifi_Ping_Ms, (int)pingTimes.Average()));
            if (pingTimes.Count > 0)
                return new TestResult(TestTreeEntryStatus.Warning, Resources.Wifi_Ping_PacketsLost);

            Context.Abort();
            return new TestResult(TestTreeEntryStatus.Fail, Resources.Wifi_Ping_DestinationUnreachable);
        }
    }
}
