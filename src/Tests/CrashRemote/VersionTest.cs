/*
 * Reads the module identification string and parses it into a serial number and a version. The
 * serial number is always logged. The version is stored in Context and compared with the customer
 * CrashRemote version in the settings. A mismatch logs both versions and gives a Warning; a match
 * gives Success with the version as the message.
 */
using System;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.DiagnosticTool.Util;
using log4net;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.CrashRemote
{
    /// <summary>
    /// Test that calls Cs3Identification and parses the output.
    /// </summary>
    internal class VersionTest : TestTreeEntry
    {

        public VersionTest()
            : base(Resources.Test_Version,false)
        {
        }

        public override TestResult Perform( IoControllerConnection connection )
        {
            // The raw identification string is parsed by CrashRemoteHelper; only SerialNo and
            // Version are used here.
            CrashRemoteId identification = CrashRemoteHelper.ParseIdString( connection.Cs3ReadModuleID() );
            LogLine( Properties.Resources.SerialNo, identification.SerialNo );
            // Stored before the comparison, so Context holds the version that was read even on a
            // mismatch.
            Context.VersionSpecs.CrashRemote = identification.Version;
            if (!Settings.Default.CustomerCrashRemoteVersion.Equals(identification.Version))
            {
                // The version read is logged only on a mismatch; on a match it appears as the
                // result message instead.
                LogLine( Resources.Version, identification.Version );
                LogLine( Resources.VersionMismatchExpected, Settings.Default.CustomerCrashRemoteVersion );

                return new TestResult(TestTreeEntryStatus.Warning,Resources.VersionMismatch);
            }

            return new TestResult(TestTreeEntryStatus.Success,identification.Version);
        }
    }
}
