/*
 * Reads the AccWlan boot loader version. The input buffer is cleared, the module is reset through
 * DTR, and the first line received is taken as the version. That version is logged and stored in
 * Context.VersionSpecs.AccWlan. The test then waits, clears the buffer again, and returns Warning
 * or Success depending on whether the version matches the customer AccWlan version in the
 * settings.
 */
using System;
using System.Threading;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.AccWlan
{
    /// <summary>
    /// Test that checks the version of the boot loader by resetting the module through DTR.
    /// </summary>
    internal class BootVersionTest : TestTreeEntry
    {
        public BootVersionTest()
            : base(Properties.Resources.Test_Version,false)
        {

        }

        public override TestResult Perform( IoControllerConnection connection )
        {
            // Clearing first means the line read after the reset cannot be stale data already
            // sitting in the buffer.
            connection.ClearInBuffer();

            connection.DtrReset();

            String versionString = connection.ReadLine();
            LogLine( Properties.Resources.Version, versionString );
            // This writes the same Context field as AccCommandVersionTest; the TestSuite adds only
            // one of the two tests.
            Context.VersionSpecs.AccWlan = versionString;

            // The 5 s pause and the second clear discard further output sent after the reset, so
            // it does not reach later commands.
            Thread.Sleep( 5000 );
            connection.ClearInBuffer();

            if (!Settings.Default.CustomerAccWlanVersion.Equals(versionString))
            {
                LogLine( Resources.VersionMismatchExpected, Settings.Default.CustomerAccWlanVersion );


                return new TestResult(TestTreeEntryStatus.Warning,Resources.VersionMismatch);
            }

            return new TestResult(TestTreeEntryStatus.Success,versionString);
        }
    }
}
