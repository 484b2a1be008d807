using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.DiagnosticTool.Util;
using OBRELIA.Obdario.CrashRemote;
using System;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.MatchPortBg
{
    internal class VersionTest : TestTreeEntry
    {
        public VersionTest()
            : base(Resources.Test_Version, false)
        {
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            string response = MatchPortBgHelper.EnterMode(connection, 'x');
            LogLine(response);
            // The version is the text after "Software version " (17 characters) up to the next "
            // \r\n"; e.g. "Software version V6.1 \r\n" gives "V6.1".
            int i = response.IndexOf("Software version ", StringComparison.Ordinal);
            if (i < 0)
                return new TestResult(TestTreeEntryStatus.Fail, Resources.InvalidResponse);
            response = response.Substring(i + 17);
            int j = response.IndexOf(" \r\n", StringComparison.Ordinal);
            if (j < 0)
                return new TestResult(TestTreeEntryStatus.Fail, Resources.InvalidResponse);
            response = response.Substring(0, j);
            LogLine();
            LogLine(Resources.Version, response);

            // Stored before comparing, so it is kept on a mismatch.
            Context.VersionSpecs.MatchPortBg = response;

            // Exact comparison with the configured firmware; a mismatch is only a Warning.
            if (response != Settings.Default.CustomerMatchPortBgFirmware)
            {
                LogLine(Resources.VersionMismatchExpected, Settings.Default.CustomerMatchPortBgFirmware);
                return new TestResult(TestTreeEntryStatus.Warning, Resources.VersionMismatch);
            }
            return new TestResult(TestTreeEntryStatus.Success, response);
        }
    }
}
