/*
 * Runs "show" at the enable prompt, logs the output and takes the rest of the line after "FW
 * Version / Date   : " as the firmware version. The value is stored in the context's version specs
 * and compared with the configured customer firmware; a mismatch is a Warning.
 */
using System;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.MatchPortBgPro
{
    internal class VersionTest : TestTreeEntry
    {
        public VersionTest() : base(Resources.Test_Version, false)
        {
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            connection.WriteString("show\r");
            var response = connection.WaitFor("(enable)##");
            LogLine(response);
            var searchString = "FW Version / Date   : ";
            var startIdx = response.IndexOf(searchString, StringComparison.Ordinal);
            if (startIdx < 0)
            {
                return new TestResult(TestTreeEntryStatus.Fail, Resources.InvalidResponse);
            }
            startIdx += searchString.Length;
            var endIdx = response.IndexOf("\r\n", startIdx, StringComparison.Ordinal);
            // Everything up to the line break is kept, so the value holds the whole remainder of
            // that line.
            var firmwareVersion = response.Substring(startIdx, endIdx - startIdx);
            Context.VersionSpecs.MatchPortBgPro = firmwareVersion;
            // An exact string comparison, so any extra or missing character counts as a mismatch.
            if (firmwareVersion != Settings.Default.CustomerMatchPortBgProFirmware)
            {
                LogLine(firmwareVersion);
                LogLine(Resources.VersionMismatchExpected, Settings.Default.CustomerMatchPortBgProFirmware);
                return new TestResult(TestTreeEntryStatus.Warning, Resources.VersionMismatch);
            }
            return new TestResult(TestTreeEntryStatus.Success, firmwareVersion);
        }
    }
}
