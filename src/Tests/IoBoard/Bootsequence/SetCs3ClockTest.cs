/*
 * Watches the IO controller's traffic during boot and checks that the clock value sent to the
 * crash remote matches both the time read from the hybrid and the time the crash remote
 * acknowledges. Perform raises the read timeout, then loops over framed responses. A time response
 * stores the hybrid time, a set-clock message is decoded and compared with it, and an acknowledge
 * message is parsed and compared with the decoded set time, which ends the loop. Stray text
 * arriving before a frame is logged and skipped. The original timeout is restored on every exit,
 * and on success the method pauses and clears the input buffer.
 */
using System;
using System.Globalization;
using System.Text;
using System.Threading;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.Hybrid;
using OBRELIA.Obdario.Hybrid.CommandSets;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.IoBoard.Bootsequence
{
    internal class SetCs3ClockTest : TestTreeEntry
    {
        public SetCs3ClockTest()
            : base(Resources.Test_Io_SetCs3Time, false)
        {
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            // Saved so the finally block can put back whatever timeout the caller had set.
            int originalTimeout = connection.ReadTimeout;
            try
            {
                //CS3 time sync may take some time, e.g. when abruptly restarting the time daemon
                connection.ReadTimeout = 15000;
                // Both start null, and the set-clock case compares against hybridTime, so the
                // hybrid time response must arrive first: a set-clock message seen earlier
                // compares a value with null and fails the test.
                DateTime? hybridTime = null;
                DateTime? crashRemoteTime = null;
                // Only the acknowledge case sets this; every other way out of the loop is a return
                // or an exception.
                bool exitLoop = false;
                do
                {
                    ObdarioResponse response;
                    try
                    {
                        response = connection.ReadObdarioResponse();
                    }
                    catch (ObdarioProtocolException e)
                    {
                        //sometimes line is written before response
                        if (e.ExceptionType == ObdarioProtocolExceptionType.UnrequestedData)
                        {
                            // The exception buffer holds the bytes already read when the data was
                            // found not to be a frame. The rest of that line is appended so the
                            // whole stray text is logged.
                            var startOfString = Encoding.ASCII.GetString(e.Buffer);
                            startOfString += connection.ReadLine();
                            // The following line is read and dropped, so the next
                            // ReadObdarioResponse starts on fresh input.
                            connection.ReadLine();
                            LogLine(startOfString);
                            // In a do-while, continue jumps to the condition; exitLoop is still
                            // false here, so reading simply resumes.
                            continue;
                        }
                        // Any other protocol error propagates, with the finally block still
                        // restoring the timeout.
                        throw;
                    }
                    switch (response.Command)
                    {
                        //Crash Remote 3 Clock SYNC time
                        case MEKCommand.EnterNonativeCommandMode:
                            // Drops 8 leading and 3 trailing bytes of the raw frame; for example,
                            // a 30-byte frame yields a 19-character string.
                            var responseString = Encoding.ASCII.GetString(response.RawData, 8,
                                response.RawData.Length - 8 - 3);
                            // Cuts the 11-character "SetClock:V:" prefix and one trailing
                            // character; the 19-character example leaves 7 characters for
                            // DecodeTime.
                            var responseTime = responseString.Substring("SetClock:V:".Length,
                                responseString.Length - "SetClock:V:".Length - 1);
                            crashRemoteTime = Cs3Protocol.DecodeTime(responseTime);
                            LogLine("Set Crash Remote time: {0} / {1}", responseString, crashRemoteTime);
                            // A lifted nullable comparison, so it is also unequal when only one
                            // side is null.
                            if (hybridTime != crashRemoteTime)
                            {
                                return new TestResult(TestTreeEntryStatus.Fail, "IO sets different time from hybrid");
                            }
                            break;
                        //Crash Remote 4 Clock ACK time
                        case MEKCommand.ExitNonativeCommandMode:
                            // Drops 8 leading bytes and 1 trailing byte, then splits at '-'. Part
                            // 1 is placed before part 0, so the frame carries the two pieces in
                            // the reverse of the order DateTime.Parse receives them.
                            var timestampParts = Encoding.ASCII.GetString(response.RawData, 8,
                                response.RawData.Length - 8 - 1).Split('-');
                            // Parsed with German culture rules; text that does not fit throws
                            // FormatException, which nothing here catches.
                            var crashRemoteAck =
                                DateTime.Parse(
                                    timestampParts[1] + " " + timestampParts[0],
                                    new CultureInfo("de-DE"));
                            LogLine("Crash Remote time: " + crashRemoteAck);
                            // crashRemoteTime is still null if no set-clock message came first, so
                            // an acknowledge arriving before it fails.
                            if (crashRemoteAck != crashRemoteTime)
                            {
                                return new TestResult(TestTreeEntryStatus.Fail, "Crash Remote responds with different time");
                            }
                            exitLoop = true;
                            break;
                        //Get time response
                        case MEKCommand.AccGetTime:
                            // The time is parsed from offset 6 of the raw data; null means the
                            // bytes could not be read as a time.
                            hybridTime = MEKConverter.ParseEKMTime(response.RawData, 6);
                            if (hybridTime == null)
                            {
                                return new TestResult(TestTreeEntryStatus.Fail, Resources.InvalidResponse);
                            }
                            LogLine("Read hybrid time: " + hybridTime);
                            break;
                        default:
                            // Frames of any other command are logged and the loop keeps reading.
                            LogLine(response.ToString());
                            break;
                    }
                } while (!exitLoop);
            }
            finally
            {
                connection.ReadTimeout = originalTimeout;
            }
            //give module the possibility to wake up
            Thread.Sleep(2000);
            // Drops whatever the module sent during the pause so it does not reach the next test.
            connection.ClearInBuffer();
            return new TestResult(TestTreeEntryStatus.Success, Resources.OK);
        }
    }
}
