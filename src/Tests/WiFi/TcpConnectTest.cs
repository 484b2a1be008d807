/*
 * A network connect step. It clears the shared connection, then makes up to three tries to open a
 * TCP connection to the host on port 10001, waiting at most four seconds each time. On success it
 * stores a new connection, allowing three tries per command, in the test context for the later
 * steps. After three failed tries it aborts the context and reports Fail, and Interprete then adds
 * the TCP connection error text.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Reflection;
using log4net;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.WiFi
{
    class TcpConnectTest : TestTreeEntry
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string _hostname;

        public TcpConnectTest(string hostname)
            : base(Resources.Wifi_Connect, false)
        {
            _hostname = hostname;
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            // The connection is cleared first, so that a failed attempt leaves no earlier
            // connection for the later steps.
            Context.Connection = null;
            Log.Debug("Opening TCP connection...");

            const int numberOfRetries = 3;
            for (int i = 0; i < numberOfRetries; i++)
            {
                LogLine(string.Format(Resources.Test_Wifi_Connect, i + 1));
                try
                {
                    Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // WaitOne returns after 4000 ms even while the socket is still connecting.
                    // Only Socket.Connected decides the outcome, and a socket that did not connect
                    // is closed before the next try.
                    socket.BeginConnect(_hostname, 10001, null, null).AsyncWaitHandle.WaitOne(4000, true);
                    if (!socket.Connected)
                    {
                        socket.Close();
                        continue;
                    }

                    LogLine(Resources.Test_Wifi_Connected);
                    Context.Connection = new IoControllerConnection(socket) { MaxCommandTries = 3 };
                    return new TestResult(TestTreeEntryStatus.Success, Resources.OK);
                }
                catch (Exception ex)
                {
                    // An exception is logged and uses up one of the three tries, just like a
                    // timeout.
                    LogLine(ex.Message);
                }
            }
            Context.Abort();
            return new TestResult(TestTreeEntryStatus.Fail, Resources.Error);
        }
        protected override void Interprete(List<string> interpretations)
        {
            if (TotalStatus == TestTreeEntryStatus.Fail)
            {
                interpretations.Add(Resources.Interpretation_TcpConnection_Error);
            }
        }
    }
}
