/*
 * Checks that triggering the horn does not add a crash log entry. The last log entry is read
 * before and after the operator triggers the horn, and a new entry is logged if one appeared. The
 * crash state is then cleared and checked again. A crash that cannot be cleared is a Fail whatever
 * the log shows. Otherwise the result is Success when the entry is unchanged and Fail when a new
 * one appeared.
 */
using System.Reflection;
using System.Threading;
using System.Windows;
using log4net;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.CrashRemote
{
    internal class HornInterferenceTest : TestTreeEntry
    {
        /// <summary>
        /// Logger.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );

        public HornInterferenceTest()
            : base( Resources.Test_Cs3_Horn, false )
        {
        }

        public override TestResult Perform( IoControllerConnection connection )
        {

            // The entry before the horn is the baseline; it may be null when the log is empty.
            Cs3LogEntryResponse entryBefore = connection.Cs3ReadLastLogEntry();

            // The modal box blocks this test until the operator presses OK, so the second read
            // only happens after the horn has been triggered.
            MessageBox.Show(Resources.Test_Cs3_PleaseTriggerHorn,Resources.Test_Cs3_Horn,MessageBoxButton.OK,MessageBoxImage.Information);

            Cs3LogEntryResponse entryAfter = connection.Cs3ReadLastLogEntry();
            // A null entry afterwards counts as no change. If the entry before was null and one
            // exists afterwards, Equals(null) is expected to be false, so that case counts as a
            // change.
            bool noChangeInEntry = entryAfter == null || entryAfter.Equals(entryBefore);

            if (!noChangeInEntry)
            {
                LogLine( Resources.LogEntry, entryAfter.RawText );
                LogLine( Resources.LogEntry, entryAfter.ToReadableString() );
            }

            // The crash is cleared in every case, so the module is left out of crash even when the
            // test fails.
            connection.ClearCrash();

            // Waits 800 ms before asking for the status, giving the clear time to take effect.
            Thread.Sleep( 800 );

            // A remaining crash takes priority over the log result and makes the test fail.
            if (connection.GetModuleStatus().IsCrash)
            {
                Log.Info( "Could not clear crash after test" );
                return new TestResult( TestTreeEntryStatus.Fail, Resources.Cs3_ClearCrashFailed );
            }


            // With the crash cleared, the result depends only on whether the horn produced a log
            // entry.
            if (noChangeInEntry)
            {
                return new TestResult( TestTreeEntryStatus.Success, Resources.Test_Cs3_HornDidNotCreateEntry );
            }
            return new TestResult( TestTreeEntryStatus.Fail, Resources.Test_Cs3_HornShouldNotCreateEntry );
        }
    }
}
