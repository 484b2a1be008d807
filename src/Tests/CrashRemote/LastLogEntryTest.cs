/*
 * Reads the most recent log entry and classifies it. A null entry means nothing is stored and
 * gives Success. An entry whose raw text starts with "N:" is logged and also gives Success.
 * Anything else gives Fail as an invalid response.
 */
using System;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.CrashRemote
{
    /// <summary>
    /// Test, that reads the last log entry using the readlastlogentry command.
    /// </summary>
    internal class LastLogEntryTest : TestTreeEntry
    {
        public LastLogEntryTest()
            : base(Resources.Test_Cs3_ReadLastLogEntry,false)
        {
        }

        public override TestResult Perform( IoControllerConnection connection )
        {
            Cs3LogEntryResponse entry = connection.Cs3ReadLastLogEntry();

            // A null entry is treated as an empty log, which is a pass, not an error.
            if (entry == null)
            {
                return new TestResult(TestTreeEntryStatus.Success,Resources.Cs3_NoEntryStored);
            }
            else if (entry.RawText.StartsWith( "N:" ))
            {
                // Only entries with the "N:" prefix are written to the log.
                LogLine( Resources.LogEntry, entry.RawText );

                return new TestResult(TestTreeEntryStatus.Success,Resources.Cs3_EntryReturned);
            }
            // Reached only for a non-null entry without the "N:" prefix.
            return new TestResult( TestTreeEntryStatus.Fail, Resources.InvalidResponse );
        }

    }

}
