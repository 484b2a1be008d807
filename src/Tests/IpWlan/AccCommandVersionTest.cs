/*
 * Reads the ACC status, logs the raw version, strips its config part and stores the stripped value
 * in the context's version specs. It then compares that value with the configured customer
 * version; a mismatch is a Warning, not a failure.
 */
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.DiagnosticTool.Util;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.IpWlan
{
    internal class AccCommandVersionTest : TestTreeEntry
    {
        public AccCommandVersionTest()
            : base(Resources.Test_Acc_Version, false)
        {
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            var statusResponse = connection.AccGetStatus();
            var version = statusResponse.Version;
            LogLine(Resources.Version, version);
            version = IpWlanVersionHelper.RemoveConfigPartAccCommand(version);
            // Stored before the comparison, so the version is recorded even on a mismatch.
            Context.VersionSpecs.IpWlanAcc = version;

            if (!(Settings.Default.CustomerIpWlanAccVersion.Equals(version)))
            {
                LogLine(Resources.VersionMismatchExpected, Settings.Default.CustomerIpWlanAccVersion);
                return new TestResult(TestTreeEntryStatus.Warning, Resources.VersionMismatch);
            }
            // The success text is the unstripped version, while the comparison above used the
            // stripped one.
            return new TestResult(TestTreeEntryStatus.Success, statusResponse.Version);
        }
    }
}
