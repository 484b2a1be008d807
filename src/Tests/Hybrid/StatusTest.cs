/*
 * Reports the module status flags as a comma-joined text. The crash flag lowers the result to
 * Warning. The raw status byte is logged, and the test is skipped until ConnectionInitTest has
 * run.
 */
using System.Collections.Generic;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.Hybrid
{
    internal class StatusTest : TestTreeEntry
    {
        public StatusTest()
            : base(Resources.Test_Hybrid_Status)
        {
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            if (!Context.HybridInited)
            {
                return new TestResult(TestTreeEntryStatus.Warning, Resources.Skipped);
            }

            var status = connection.GetModuleStatus();
            // The first entry is always present and states logged-on or not-logged-on, so the
            // joined text is never empty.
            var resultStrings = new List<string>{ status.IsLoggedOn ? Resources.Hybrid_LoggedOn : Resources.Hybrid_NotLoggedOn};
            if (status.IsCrash)
            {
                resultStrings.Add(Resources.Hybrid_Crash);
            }
            if (status.IsSeated)
            {
                resultStrings.Add(Resources.Hybrid_Seat);
            }

            // Example: logged on, no crash, seated gives the logged-on text and the seat text
            // joined by ", ".
            var resultString = string.Join(", ", resultStrings.ToArray());

            LogLine(string.Format(Resources.Hybird_StatusByte, (byte)status.RawStatus));

            // Only IsCrash affects the status. Seated or not-logged-on still returns Success.
            return new TestResult(status.IsCrash ? TestTreeEntryStatus.Warning : TestTreeEntryStatus.Success, resultString);
        }
    }
}
