/*
 * Reads the profile whose number ReadInfoTest saved in Context, and logs its teach text and its
 * two parameters. If no profile number is known, the read is skipped with a Warning.
 */
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.CrashRemote
{
    /// <summary>
    /// Test, that reads the cs3 configuration of the current cs3 profile from the
    /// module.
    /// </summary>
    internal class ReadCurrentProfileTest : TestTreeEntry
    {
        public ReadCurrentProfileTest()
            : base( Resources.Test_Cs3_ReadCurrentProfile, false )
        {
        }

        public override TestResult Perform( IoControllerConnection connection )
        {
            // CurrentCs3Profile is only set by ReadInfoTest, which the CrashRemote suite adds just
            // before this test; if that test never got that far, the value is still null.
            if (Context.CurrentCs3Profile == null)
            {
                // A skip is reported as a Warning, so it does not count as a failure.
                LogLine( Resources.Cs3_SkipDueToUnknownProfileNumber );
                return new TestResult( TestTreeEntryStatus.Warning, Resources.Skipped );
            }

            // Value is safe to read here because of the null check above.
            Cs3Profile profile = connection.Cs3ReadProfile( Context.CurrentCs3Profile.Value );

            LogLine( Resources.Cs3_TeachText, profile.TeachText );
            LogLine( "Para1: " + profile.Para1 );
            LogLine( "Para2: " + profile.Para2 );

            return new TestResult( TestTreeEntryStatus.Success, Resources.OK );
        }
    }
}
