/*
 * Asks the module for its firmware version, stores the version line in Context.VersionSpecs.V6,
 * and compares it exactly with the customer setting. A mismatch gives Warning, and output that
 * cannot be parsed gives Fail.
 */
using System;
using System.Collections.Generic;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.Hybrid;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.V6
{
    internal class VersionTest : TestTreeEntry
    {
        public VersionTest()
            : base(Resources.Test_Version)
        {
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            connection.WriteString("v6 --version\r");

            // Waits one second before reading, so the reply has time to arrive after the command
            // echo.
            System.Threading.Thread.Sleep(1000);
            // response starts with the command we just issued:
            // v6 --version
            // v6 (version 1.0.2.6)
            // root@SystemV6:~
            var response = connection.WaitFor("v6 (version ", 2000);

            // The search runs again on the returned text to find where the version line starts.
            var searchString = "v6 (version ";
            var startIndex = response.IndexOf(searchString, StringComparison.Ordinal);
            // The end of the line is the first "\r" after the marker.
            var endIndex = response.IndexOf("\r", startIndex, StringComparison.Ordinal);
            if (startIndex < 0 || endIndex < 0)
            {
                return new TestResult(TestTreeEntryStatus.Fail, Resources.InvalidResponse);
            }

            var v6Version = response.Substring(startIndex, endIndex - startIndex);
            // The version is stored before the comparison, so it is recorded even when it
            // mismatches.
            Context.VersionSpecs.V6 = v6Version;
            LogLine(v6Version);

            if (v6Version == Settings.Default.CustomerV6Firmware)
            {
                return new TestResult(TestTreeEntryStatus.Success, Resources.OK);
            }
            else
            {
                LogLine(Resources.VersionMismatchExpected, Settings.Default.CustomerV6Firmware);
                return new TestResult(TestTreeEntryStatus.Warning, Resources.VersionMismatch);
            }
        }

        /// <summary>
        /// Empty on purpose, so no base interpretation is added for this test.
        /// </summary>
        protected override void Interprete(List<string> interpretations)
        {
            // don't print interpretation nothing bad happened
        }
    }
}
