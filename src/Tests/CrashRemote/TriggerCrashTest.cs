/*
 * Triggers a crash on the module and checks that it was logged. It raises the retry count around
 * the init command and restores it afterwards. It clears any crash already present and skips with
 * a Warning if that fails. It reads the memory partition before and after the trigger and walks
 * the log from the newest entry looking for a crash entry. Finally it clears the crash again and
 * checks the status. Not finding the entry gives a Warning; a crash that remains set gives a Fail.
 */
using System.Reflection;
using System.Threading;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.Hybrid;
using log4net;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.CrashRemote
{
    /// <summary>
    /// Test, that triggers a crash using the cs3triggercrashsignal and checks for
    /// the correct logging of the event.
    /// </summary>
    internal class TriggerCrashTest : TestTreeEntry
    {
        /// <summary>
        /// Logger.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(
            MethodBase.GetCurrentMethod().DeclaringType );


        public TriggerCrashTest()
            : base(Resources.Test_Cs3_TriggerCrash,false)
        {
        }

        public override TestResult Perform( IoControllerConnection connection )
        {
            // The previous retry count is restored in the finally block below.
            int oldTries = connection.MaxCommandTries;
            connection.MaxCommandTries = 10; // try really hard to get these two commands
                                            // through, otherwise the test will proceeed and produce
                                            // false results
            try
            {
                // first ensures that the module has the correct settings
                connection.ObdarioInit();
            }
            finally
            {
                // Restored in finally, so the old count comes back even when ObdarioInit throws.
                connection.MaxCommandTries = oldTries;
            }

            connection.SetStatusAddress( DataOutputFormat.ThreeByteBE );

            // The status is read before and after clearing. Only the second read decides whether
            // the test can go on.
            if (connection.GetModuleStatus().IsCrash)
            {
                Log.Debug( "Module in crash, deleting..." );

                LogLine( Resources.Cs3_ClearCrashBefore );

                connection.ClearCrash();
            }

            if (connection.GetModuleStatus().IsCrash)
            {
                Log.Info( "Could not clear crash before" );

                LogLine( Resources.Cs3_ClearCrashBeforeFailed );
                // The test cannot tell a new crash from the old one, so it stops here as a Warning
                // instead of a Fail.
                return new TestResult(TestTreeEntryStatus.Warning,Resources.Skipped);
            }


            // The log bounds from this partition are used by DetectCrashLogEntry for wrapping
            // around.
            MemoryPartition memoryBefore = connection.ReadMemoryPartiton();

            Log.Info( "Triggering crash" );
            connection.Cs3TriggerCrashSignal();

            // Waits 8 s after the trigger before reading the partition again, giving the module
            // time to write the entry.
            Thread.Sleep(8000);

            MemoryPartition memoryAfter = connection.ReadMemoryPartiton();

            // Only the newest log position of memoryAfter is used; the bounds come from
            // memoryBefore.
            bool crashEntryFound = DetectCrashLogEntry( connection, memoryBefore,
                                                        memoryAfter );

            // One retry on ObdarioIOException; a second exception is not caught and leaves
            // Perform.
            try
            {
                connection.ClearCrash();
            }
            catch (ObdarioIOException)
            {
                connection.ClearCrash();
            }
            // Waits 800 ms so the clear has taken effect before the status is checked below.
            Thread.Sleep( 800 );

            // The crash has already been cleared at this point, so a missing entry is reported
            // without leaving the module in crash.
            if (!crashEntryFound)
            {
                Log.Info( "No crash entry found in log" );
                return new TestResult( TestTreeEntryStatus.Warning, Resources.Cs3_CrashNotRegistered );
            }

            // Reached only when an entry was found; a crash that is still set then gives a Fail.
            if (connection.GetModuleStatus().IsCrash)
            {
                Log.Info( "Could not clear crash after test" );
                return new TestResult( TestTreeEntryStatus.Fail, Resources.Cs3_ClearCrashFailed );
            }

            return new TestResult( TestTreeEntryStatus.Success, Resources.OK );
        }


        /// <summary>
        /// Start with the newest entry and walk through the log until we are back to a position
        /// were a crash entry has been logged (failure) or at the limit and the
        /// entry at the start does indicate the start of the overflow (no failure)
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="logStatusBefore"></param>
        /// <param name="logStatusAfter"></param>
        /// <returns></returns>
        private bool DetectCrashLogEntry( IoControllerConnection connection,
                                          MemoryPartition logStatusBefore,
                                          MemoryPartition logStatusAfter )
        {
            // The walk starts at the newest entry written after the trigger.
            int pos = logStatusAfter.NewestLogEntryPos;

            bool foundCrashEntry = false;

            // At most 10 entries are read, so a log without a crash entry ends the walk after 10
            // reads.
            for (int i = 0; i < 10; i++)
            {
                // Large-memory modules are read from flash, with the second argument true only on
                // the first read; the others are read from EEPROM.
                LogEntry entry = connection.Capabilities.UsesLargeMemory()?
                        connection.ReadLogEntryFromFlash(pos,i==0,false):
                        connection.ReadLogEntryFromEEProm( pos );

                // Every entry visited is logged with its position and Transponder value.
                LogLine( Resources.Hybrid_LogEntry, pos, entry.Transponder );

                // An entry with a Transponder value of 1 or 2 counts as the crash entry and ends
                // the walk.
                if (entry.Transponder == 2 || entry.Transponder == 1)
                {
                    foundCrashEntry = true;

                    break;
                }
                else
                {
                    if (connection.Capabilities.UsesLargeMemory())
                    {
                        // On large-memory modules the walk moves to lower positions. Below
                        // LowerLogBound, it reads the entry at 65535: if that is an end marker the
                        // walk stops, and otherwise it wraps to UpperLogBound.
                        pos--;
                        if (pos < logStatusBefore.LowerLogBound)
                        {
                            if (connection.ReadLogEntryFromFlash( 65535, false,false ).IsEndMarker())
                            {
                                break;
                            }
                            else
                            {
                                pos = logStatusBefore.UpperLogBound;
                            }
                        }
                    }
                    else
                    {
                        // On EEPROM modules the walk moves to higher positions. For example, with
                        // newest 5, lower 0 and upper 7, it reads 5, 6 and 7, then checks entry 0:
                        // an end marker stops the walk, and otherwise it carries on from 0.
                        pos++;
                        if (pos > logStatusBefore.UpperLogBound)
                        {
                            if (connection.ReadLogEntryFromEEProm( logStatusBefore.LowerLogBound ).IsEndMarker())
                            {
                                break;
                            }
                            else
                            {
                                pos = logStatusBefore.LowerLogBound;
                            }
                        }
                    }
                }

            }
            // False when no crash entry was found in up to 10 reads or the walk stopped at an end
            // marker.
            return foundCrashEntry;
        }


    }
}
