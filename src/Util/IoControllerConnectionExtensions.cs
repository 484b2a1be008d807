/*
 * Extension methods that drive a text shell over an IO-controller connection. V6Login brings the
 * module to its root shell prompt. V6ShellCommand then runs one command and cuts its output out of
 * the echoed text. ReadEverythingForInterval gathers all incoming bytes for a fixed time. Both
 * shell helpers clear the input buffer first, so stale bytes cannot be mistaken for a prompt, and
 * V6ShellCommand waits for the shell prompt, so it only completes after a login.
 */
using System;
using System.Text;
using System.Threading;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.Hybrid;
using OBRELIA.Obdario.DiagnosticTool.Properties;

namespace OBRELIA.Obdario.DiagnosticTool.Util
{
    internal static class IoControllerConnectionExtensions
    {
        public static void V6Login(this IoControllerConnection connection)
        {
            var timeoutInSeconds = 10;
            var success = false;
            // Up to three attempts are made; any exception in an attempt moves on to the next, and
            // only three failures end in V6LoginException.
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    connection.ClearInBuffer();
                    var loginSequence = "root@SystemV6:";
                    // A bare line ending is sent so the read that follows shows which prompt the
                    // module is at.
                    connection.WriteString("\r\n");
                    var bytes = new byte[100];
                    Thread.Sleep(1000);  // Wait for some time to seed all login text
                    // Only one read of at most 100 bytes is examined; a prompt beyond that is left
                    // to the WaitFor calls below.
                    connection.Read(bytes, 0, bytes.Length);
                    var login = Encoding.ASCII.GetString(bytes);

                    // A shell prompt already present means the module is logged in. Otherwise the
                    // login prompt is awaited unless it was already seen, then the name and
                    // password from settings are sent, each step with a 10 s timeout.
                    if (!login.Contains(loginSequence))
                    {
                        string loginPrompt = "SystemV6 login:";
                        if (!login.Contains(loginPrompt))
                        {
                            connection.WaitFor(loginPrompt, timeoutInSeconds * 1000);
                        }
                        connection.WriteString($"{Settings.Default.V6Login}\r\n");
                        connection.WaitFor("Password:", timeoutInSeconds * 1000);
                        connection.WriteString($"{Settings.Default.V6Password}\r\n");
                        connection.WaitFor(loginSequence, timeoutInSeconds * 1000);
                    }

                    success = true;
                }
                catch (Exception)
                {
                    continue;
                }
                break;
            }
            if (!success)
            {
                throw new V6LoginException();
            }
        }

        /// <summary>
        /// Returns the text between the echoed command line and the next CRLF plus prompt; for
        /// example "ls\r\na b\r\nroot@SystemV6:" yields "a b".
        /// </summary>
        public static string V6ShellCommand(this IoControllerConnection connection, string command, int timeoutInMs = 2000)
        {
            connection.ClearInBuffer();
            connection.WriteString(command + "\r");
            const string loginSequence = "root@SystemV6:";
            var sequenceAfterCommand = command + "\r\n";
            var sequenceAfterOutput = "\r\n" + loginSequence;
            var totalResult = connection.WaitFor(sequenceAfterOutput, timeoutInMs);
            int index = totalResult.IndexOf(sequenceAfterCommand, StringComparison.Ordinal);
            var commandOutput = totalResult.Substring(index + sequenceAfterCommand.Length);

            // Searched again in the remainder so that only the text before the closing prompt is
            // returned.
            index = commandOutput.IndexOf(sequenceAfterOutput, StringComparison.Ordinal);
            return commandOutput.Substring(0, index);
        }

        public static string ReadEverythingForInterval(this IoControllerConnection connection, int seconds)
        {
            string result = string.Empty;
            var buffer = new byte[256];
            var stoppingTime = DateTime.Now.AddSeconds(seconds);
            // Read timeouts are swallowed so the loop keeps polling until the deadline; each chunk
            // is decoded as ASCII and appended.
            while (DateTime.Now < stoppingTime)
            {
                try
                {
                    int read = connection.Read(buffer, 0, buffer.Length);
                    result += Encoding.ASCII.GetString(buffer, 0, read);
                }
                catch (ResponseTimeoutException)
                {
                }
            }

            return result;
        }

        internal class V6LoginException : Exception
        {
            public V6LoginException() : base("Could not login to V6 module")
            {
            }
        }
    }
}
