/*
 * Asks the module for its status over the connection and treats the Version field of the response
 * as the AccWlan version. That version is logged and written to Context.VersionSpecs.AccWlan. It
 * is then compared with the customer AccWlan version in the settings: a mismatch gives a Warning,
 * and a match gives Success with the version as the message.
 */
using System;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.Hybrid;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.AccWlan
{
    /// <summary>
    /// Reads the version through the acc status command.
    /// </summary>
    internal class AccCommandVersionTest : TestTreeEntry
    {

        public AccCommandVersionTest()
            : base(Resources.Test_Acc_Version,false)
        {

        }

        public override TestResult Perform( IoControllerConnection connection )
        {
            // Unlike the boot version tests, this needs no DTR reset or buffer handling; the
            // version comes from a single command.
            AccGetStatusResponse response = connection.AccGetStatus();

            LogLine( Properties.Resources.Version, response.Version );
            Context.VersionSpecs.AccWlan = response.Version;

            // Exact string comparison; a mismatch gives a Warning rather than a Fail.
            if (!Settings.Default.CustomerAccWlanVersion.Equals(response.Version))
            {
                LogLine( Resources.VersionMismatchExpected, Settings.Default.CustomerAccWlanVersion );


                return new TestResult(TestTreeEntryStatus.Warning,Resources.VersionMismatch);
            }

            return new TestResult(TestTreeEntryStatus.Success,response.Version);
        }
    }
}
