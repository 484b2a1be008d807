/*
 * Reads the hybrid module type version, records it in the shared version specs, and compares it
 * with the customer setting. A mismatch gives Warning, and the test is skipped before
 * ConnectionInitTest.
 */
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.Hybrid;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.Hybrid
{
    internal class VersionTest : TestTreeEntry
    {
        public VersionTest()
            : base(Resources.Test_Version)
        {
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            if (!Context.HybridInited)
            {
                return new TestResult(TestTreeEntryStatus.Warning, Resources.Skipped);
            }

            GetVersionResponse response;
            // An ObdarioIOException is logged as AccError and then rethrown, so it leaves this
            // method as an exception rather than as a TestResult.
            try
            {
                response = connection.GetVersion();
            }
            catch (ObdarioIOException)
            {
                LogLine(Resources.AccError);
                throw;
            }
            LogLine(Resources.Hybrid_Type + response.ReadableModuleTypeVersion);
            // The version is stored before the comparison, so a mismatching version is still
            // recorded in the version specs.
            Context.VersionSpecs.HybridTypeVersion = response.ReadableModuleTypeVersion;

            // This is an exact string Equals, so any difference in case, spacing or a suffix
            // counts as a mismatch.
            if (!Settings.Default.CustomerHybridTypeVersion.Equals(response.ReadableModuleTypeVersion))
            {
                LogLine(Resources.VersionMismatchExpected, Settings.Default.CustomerHybridTypeVersion);
                return new TestResult(TestTreeEntryStatus.Warning, Resources.VersionMismatch);
            }
            else
            {
                return new TestResult(TestTreeEntryStatus.Success, response.ReadableModuleTypeVersion);
            }
        }
    }
}
