/*
 * Brings a MatchPort b/g Pro into command mode. After a DTR reset, a helper thread sends "!" every
 * 400 ms until the module echoes "!". Then "xyz" is sent and the ">>" command prompt is awaited.
 * When a config password is given, a password prompt is expected instead, answered, and followed
 * by ">>". Timeout buffers are checked for the other prompt, so a missing, unexpected or wrong
 * password each ends in its own exception type.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using log4net;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.Hybrid;
using OBRELIA.Util.Logging;

namespace OBRELIA.Obdario.DiagnosticTool.Util
{
    static class MatchPortBgProHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // sends '!' to the MP, until '!' is echoed
        public static void EnterMode(IoControllerConnection connection, string configPassword = null)
        {
            const int timeoutInSeconds = 15;
            bool success = false;

            // Three attempts of 15 s each; a TimeoutException retries, and the finally stops and
            // joins the sender before the next DTR reset, so two senders never run at once.
            for (int i = 0; i < 3; i++)
            {
                connection.DtrReset();

                var threadParams = new SendCharThreadParams { Connection = connection };
                var thread = new Thread(SendCharThread);
                thread.Start(threadParams);

                try
                {
                    connection.WaitFor("!", timeoutInSeconds * 1000);
                    success = true;
                    break;
                }
                catch (TimeoutException)
                {
                    continue;
                }
                finally
                {
                    threadParams.Aborted = true;
                    thread.Join();
                }
            }

            if (success)
            {
                // Sent "xyz", which will be echoed and then the MP enters command mode.
                connection.WriteString("xyz");

                // Wait for the command mode indicator ">>"
                if (string.IsNullOrWhiteSpace(configPassword))
                {
                    // Ensure that there is no password! (we could also be stuck in password prompt, but will that ever happen?)
                    try
                    {
                        // A null, empty or whitespace password means none is expected, so ">>"
                        // must arrive within 5 s.
                        connection.WaitFor(">>", 5000);
                    }
                    catch (ResponseTimeoutException ex)
                    {
                        var incomingData = Encoding.ASCII.GetString(ex.Buffer);
                        Log.Debug("Timeout. Buffer: " + LogHelper.BytesToHexString(ex.Buffer));

                        // The device asked for a password that was not supplied.
                        if (incomingData.Contains("Password :"))
                        {
                            throw new SocketPasswordRequiredException(ex);
                        }

                        throw;
                    }
                }
                else
                {
                    // Wait for the password prompt
                    try
                    {
                        connection.WaitFor("Password :", 5000);
                    }
                    catch (ResponseTimeoutException ex)
                    {
                        // Seeing ">>" instead of the password prompt means the module has no
                        // password set.
                        if (Encoding.ASCII.GetString(ex.Buffer).Contains(">>"))
                        {
                            throw new NoSocketPasswortConfiguredException(ex);
                        }

                        throw;
                    }
                    
                    // Enter the password
                    connection.WriteString(configPassword + "\r");

                    // A timeout after sending the password is treated as a rejected password,
                    // whatever the buffer holds.
                    try
                    {
                        // Ok v1.44 and up answer with ">>"
                        connection.WaitFor(">>", 5000);
                    }
                    catch (ResponseTimeoutException ex)
                    {
                            // The Socket password was wrong. Drop connection and inform the user that the password was wrong.
                            throw new SocketPasswordWrongException(ex);
                    }
                }
            }
            else
            {
                // Reached only when none of the three attempts saw the echo.
                throw new IOException("Could not enter MatchPort Pro command mode.");
            }
        }

        static void SendCharThread(object state)
        {
            SendCharThreadParams internalState = (SendCharThreadParams)state;
            while (!internalState.Aborted)
            {
                internalState.Connection.WriteString("!");
                Thread.Sleep(400);
            }
        }

        class SendCharThreadParams
        {
            public IoControllerConnection Connection;
            public volatile bool Aborted;
        }
    }
}
