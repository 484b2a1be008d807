/*
 * Parses the IO controller's boot output line by line, in a fixed order. It reads the IO
 * controller version, then the crash remote version for CrashPlusRemote modules only, then the
 * IpWlan version. Each line is logged, compared with the customer setting and stored in
 * Context.VersionSpecs. The reads must match the order in which the device prints its lines. A
 * line without an "Id:[...]" part ends the test as Fail. Version mismatches only give Warning, and
 * every comparison still runs.
 */
using System;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Util;
using OBRELIA.Obdario.Hybrid;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.IoBoard.Bootsequence
{
    internal class VersionsTest : TestTreeEntry
    {
        public VersionsTest()
            : base(Properties.Resources.Test_Version, false)
        {
        }

        /// <summary>
        /// The result is the text between the first "Id:[" and the last "]", trimmed. Example: "xx
        /// Id:[ABC ] yy" gives start 3+4=7 and end 11, so Substring(7,4) is "ABC ", and trimming
        /// gives "ABC".
        /// </summary>
        private string ExtractVersionFromIdString(string line)
        {
            // Id:[DIO_V1.0.5.A_")
            var start = line.IndexOf("Id:[", StringComparison.Ordinal);
            var end = line.LastIndexOf("]", StringComparison.Ordinal);
            if (start == -1 || end == -1)
            { // not found
                throw new FormatException(line);
            }
            start += 4; // "Id:[".Length;

            return line.Substring(start, end - start)
                       .Trim();
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            // The first boot line is logged but not parsed.
            LogLine(connection.ReadLine());

            // The comparisons below use &=, so a mismatch does not stop the later comparisons, and
            // every version is still read, logged and stored.
            var ok = true;

            try
            {
                // Each version line is followed by one line that is read and thrown away. Removing
                // these extra reads would shift every later parse by one line.
                var ioVersion = ExtractVersionFromIdString(connection.ReadNextNonEmptyLine());
                LogLine(Properties.Resources.Io_ControllerVersion, Properties.Resources.IpIoController, ioVersion);
                connection.ReadLine(); // skip empty line
                ok &= CompareVersion(ioVersion, Properties.Resources.IpIoController, Properties.Settings.Default.CustomerIoControllerVersion);
                // The version is stored whether or not it matched the setting.
                Context.VersionSpecs.IoController = ioVersion;

                // The crash remote line is expected only for CrashPlusRemote. For other module
                // types the next non-empty line is treated as the IpWlan line.
                if (Context.SelectedModule.ModuleType == ModuleType.CrashPlusRemote)
                {
                    var crashVersion = ExtractVersionFromIdString(connection.ReadNextNonEmptyLine());
                    // The extracted Id text is parsed again, and only its Version part is kept for
                    // logging and comparison.
                    crashVersion = CrashRemoteHelper.ParseIdString(crashVersion).Version;
                    LogLine(Properties.Resources.Io_ControllerVersion, Properties.Resources.Test_Cs3, crashVersion);
                    connection.ReadLine(); // skip empty line
                    ok &= CompareVersion(crashVersion, Properties.Resources.Test_Cs3, Properties.Settings.Default.CustomerCrashRemoteVersion);
                    Context.VersionSpecs.CrashRemote = crashVersion;
                }

                var ipWlanVersion = ExtractVersionFromIdString(connection.ReadNextNonEmptyLine());
                LogLine(Properties.Resources.Io_ControllerVersion, Properties.Resources.Test_IpWlan, ipWlanVersion);
                connection.ReadLine(); // skip empty line

                // new version format: E1.0.7.A(WCC30)
                // old version format: E1.0.0.A(US)
                // version string stored in settings: E1.0.0.A
                // remove config part ("(WCC30)" or "(US)") so we can compare it with the settings version
                ipWlanVersion = IpWlanVersionHelper.RemoveConfigPart(ipWlanVersion);

                ok &= CompareVersion(ipWlanVersion, Properties.Resources.Test_IpWlan, Properties.Settings.Default.CustomerIpWlanVersion);
                Context.VersionSpecs.IpWlan = ipWlanVersion;
            }
            catch (FormatException e)
            {
                LogLine(e.Message);
                return new TestResult(TestTreeEntryStatus.Fail, Properties.Resources.InvalidResponse);
            }

            // Reads and discards two more lines after the version block.
            connection.ReadNextNonEmptyLine();
            connection.ReadLine();

            // Mismatches are reported as Warning, never Fail. Fail comes only from unparseable
            // lines.
            return ok
                       ? new TestResult(TestTreeEntryStatus.Success, Properties.Resources.OK)
                       : new TestResult(TestTreeEntryStatus.Warning, Properties.Resources.VersionMismatch);
        }

        /// <summary>
        /// Compares with ordinal string equality. On a mismatch it logs a blank line, the returned
        /// version and the expected one, then returns false.
        /// </summary>
        private bool CompareVersion(string returnedVersion, string controllerName, string expectedVersion)
        {
            var ok = returnedVersion == expectedVersion;
            if (!ok)
            {
                LogLine();
                LogLine(Properties.Resources.Io_ControllerVersion, controllerName, returnedVersion);
                LogLine(Properties.Resources.VersionMismatchExpected, expectedVersion);
            }
            return ok;
        }
    }
}
