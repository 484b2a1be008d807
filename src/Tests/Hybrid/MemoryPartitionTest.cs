/*
 * Reads the module's memory partition, logs its bounds and the log pointer, and checks one
 * ordering rule between the log bounds.
 */
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.Hybrid
{
    internal class MemoryPartitionTest : TestTreeEntry
    {
        public MemoryPartitionTest()
            : base(Resources.Test_Hybrid_MemoryPartition)
        {
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            var part = connection.ReadMemoryPartiton();

            // The lower transponder bound is always logged as the literal 0, not as a value read
            // from the module.
            LogLine(string.Format(Resources.Hybrid_MemoryPartition, 0, part.UpperTransponderBound, part.LowerLogBound, part.UpperLogBound));
            LogLine(string.Format(Resources.Hybrid_LogPointer, part.OldestAndNextLogEntryPos));

            // Only an inverted log range fails. Equal bounds, for example 100 and 100, pass, and
            // the transponder bound is not checked.
            if (part.UpperLogBound < part.LowerLogBound)
            {
                return new TestResult(TestTreeEntryStatus.Fail, Resources.Hybird_WrongMemoryPartition);
            }
            else
            {
                return new TestResult(TestTreeEntryStatus.Success, Resources.OK);
            }
        }
    }
}
