/*
 * Reads the config over SSH to find the server address, then runs traceroute to it over the same
 * SSH session and logs the output. Any exception becomes a Fail that carries the exception
 * message. The client is disconnected in every case once it has been created.
 */
using System;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.Hybrid;
using Renci.SshNet;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.V6
{
    internal class TracerouteMekmSshTest : TestTreeEntry
    {
        /// <summary>
        /// The module's host name or address for the SSH connection. The traceroute target is read
        /// from the config instead.
        /// </summary>
        private readonly string _hostNameOrAddress;

        public TracerouteMekmSshTest(string hostNameOrAddress)
            : base(Resources.Test_TracertViaSSH)
        {
            _hostNameOrAddress = hostNameOrAddress;
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            SshClient client = null;
            try
            {
                // The login and password come from the application settings, the same ones used
                // for the serial shell login.
                client = new SshClient(_hostNameOrAddress, Settings.Default.V6Login, Settings.Default.V6Password);
                client.Connect();

                SshCommand command = client.RunCommand("cat /etc/v6.conf");
                string response = command.Result;
                // An empty config result skips extraction, and any MekmIp already in the context
                // is used.
                if (!string.IsNullOrWhiteSpace(response))
                {
                    // look for server tag
                    string openTag = "<server>";
                    string closeTag = "</server>";
                    int start = response.IndexOf(openTag, StringComparison.Ordinal);
                    // Only the opening tag is checked here. A missing closing tag makes IndexOf
                    // return -1, and the Substring exception ends up in the catch below.
                    if (start < 0)
                    {
                        return new TestResult(TestTreeEntryStatus.Fail, Resources.InvalidResponse);
                    }

                    // read IP between server tags (excluding the tags themselves)
                    start += openTag.Length;
                    var serverIp = response.Substring(start, response.IndexOf(closeTag, StringComparison.Ordinal) - start);
                    if (!string.IsNullOrWhiteSpace(serverIp))
                    {
                        Context.MekmIp = serverIp;
                    }
                }

                // Reached only if neither this config read nor an earlier step provided an
                // address.
                if (Context.MekmIp == null)
                {
                    return new TestResult(TestTreeEntryStatus.Fail, Resources.Wifi_SkipMekmIpUnknown);
                }

                // quote the address for the shell
                var quotedMekmIp = "'" + Context.MekmIp.Replace("'", "'\\''") + "'";
                // The address is single-quoted, with embedded quotes escaped as '\'', before it is
                // put into the command.
                command = client.RunCommand(string.Format("traceroute {0} -q2 -m5", quotedMekmIp));

                // The output is logged as returned; the command's exit status is not checked, so
                // an unreachable target still gives Success.
                LogLine(command.Result);
            }
            catch (System.Exception e)
            {
                // Every exception, from connect, authentication, a command or parsing, becomes
                // Fail with its message.
                return new TestResult(TestTreeEntryStatus.Fail, e.Message);
            }
            finally
            {
                // The finally block also runs for the early returns above, so the session is
                // closed on those paths too.
                if (client != null)
                {
                    client.Disconnect();
                }
            }

            return new TestResult(TestTreeEntryStatus.Success, Resources.OK);
        }
    }
}
