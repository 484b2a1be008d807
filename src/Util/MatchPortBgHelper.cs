/*
 * Forces a MatchPort b/g into a boot mode. Each attempt resets the module through DTR while a
 * helper thread keeps sending the mode character every 400 ms, and the caller waits for the
 * matching prompt. The thread and the caller share one parameter object whose volatile Aborted
 * flag stops the sender. The finally block sets that flag and joins the thread before the next
 * attempt or return.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using log4net;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.Hybrid;
using OBRELIA.Util.Logging;

namespace OBRELIA.Obdario.DiagnosticTool.Util
{
    static class MatchPortBgHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static string EnterMode(IoControllerConnection connection, char modeChar)
        {
            const int timeoutInSeconds = 25;

            // The boot prompt differs between upgrade and setup mode
            string bootModePrompt = modeChar == 'x' ? "Press Enter for Setup Mode" : "***\n\r0>";

            // Three attempts of 25 s each; only ResponseTimeoutException leads to a retry, and
            // other exceptions leave after the sender is stopped.
            for (int i = 0; i < 3; i++)
            {
                connection.DtrReset();
                var threadParams = new SendCharThreadParams {Connection = connection, CharToSend = modeChar, Aborted = false};
                Thread thread = new Thread(SendCharThread);
                thread.Start(threadParams);

                try
                {
                    // Returns the text WaitFor collected up to the prompt.
                    return connection.WaitFor(bootModePrompt, timeoutInSeconds * 1000);
                }
                catch (ResponseTimeoutException ex)
                {
                    // Not necessarily an error. It could be partial match. Try again.
                    if (ex.Buffer != null)
                    {
                        Log.Debug("Timeout, buffer: " + LogHelper.BytesToHexString(ex.Buffer));
                    }
                    continue;
                }
                finally
                {
                    // End the thread we started
                    threadParams.Aborted = true;
                    thread.Join();
                }
            }

            // Reached only when all three attempts timed out.
            throw new IOException("Could not set MatchPort b/g to requested boot mode.");
        }

        static void SendCharThread(object state)
        {
            SendCharThreadParams internalState = (SendCharThreadParams)state;
            while (!internalState.Aborted)
            {
                internalState.Connection.WriteByte((byte)internalState.CharToSend);
                Thread.Sleep(400);
            }
        }

        class SendCharThreadParams
        {
            public IoControllerConnection Connection;
            public char CharToSend;
            public volatile bool Aborted;
        }
    }
}
