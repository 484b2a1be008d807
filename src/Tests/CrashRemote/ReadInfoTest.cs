/*
 * Reads the module info and logs the current profile, the operation hours, the module time and the
 * error code. It saves the current profile number in Context for ReadCurrentProfileTest. Any error
 * code other than zero gives Fail.
 */
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.CrashRemote
{
    internal class ReadInfoTest : TestTreeEntry
    {
        public ReadInfoTest()
            : base( Resources.Test_Cs3_ReadInfo, false )
        {
        }

        public override TestResult Perform( IoControllerConnection connection )
        {
            Cs3Info info = connection.Cs3ReadInfo();

            LogLine( Resources.Cs3_CurrentProfile, info.CurrentProfile );
            LogLine( Resources.Cs3_OperationHours, info.OperationHours );
            LogLine( Resources.Cs3_ModuleTime, info.ModuleTime );
            LogLine( Resources.Cs3_ErrorCode, info.ErrorCode );

            // Saved before the error check, so the profile number is available to later tests even
            // when this test fails.
            Context.CurrentCs3Profile = info.CurrentProfile;

            // Every value read is logged before this check, so the failure still leaves the full
            // info in the log.
            if (info.ErrorCode != 0)
            {
                return new TestResult( TestTreeEntryStatus.Fail, Resources.Cs3_ErrorCodeUnequalZero );
            }

            return new TestResult( TestTreeEntryStatus.Success, Resources.OK );
        }
    }
}
