/*
 * Checks the module clock against the PC clock, but only once ConnectionInitTest has set
 * Context.HybridInited. If the clock cannot be read, the result is Fail. If the two clocks differ
 * by more than two hours, the result is Warning.
 */
using System;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.Hybrid
{
    internal class ClockTest : TestTreeEntry
    {
        public ClockTest()
            : base(Resources.Test_Hybrid_Time)
        {
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            // HybridInited is set only by ConnectionInitTest, so running this entry before it, or
            // after it threw, gives Warning "Skipped".
            if (!Context.HybridInited)
            {
                return new TestResult(TestTreeEntryStatus.Warning, Resources.Skipped);
            }

            DateTime? clock = null;
            // A FormatException from ReadClock is swallowed on purpose, so clock stays null and
            // the next check reports InvalidResponse as Fail.
            try
            {
                clock = connection.ReadClock();
            }
            catch (FormatException)
            {
            }

            if (clock == null)
            {
                return new TestResult(TestTreeEntryStatus.Fail, Resources.InvalidResponse);
            }

            var now = DateTime.UtcNow;
            // Example with the PC at 12:30 UTC: module 14:00 gives 1.5 h, which is Success; module
            // 15:00 gives 2.5 h, which is Warning. The difference is absolute, so a module clock
            // behind the PC counts the same way.
            LogLine(Resources.Hybrid_HybridTime, clock.Value);
            LogLine(Resources.Hybrid_PCTime, now);

            // a clock difference lower or equal to two hours is no problem, since this difference ...
            // ... can be caused by CET and CEST for example
            return Math.Abs((clock.Value -now).TotalHours) <= 2 ? new TestResult(TestTreeEntryStatus.Success, Resources.OK)
                                        : new TestResult(TestTreeEntryStatus.Warning, Resources.Hybrid_TimeDifferenceTooBig);
        }
    }
}
