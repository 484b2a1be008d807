/*
 * Builds the hybrid test sequence. The tests can be framed by selecting and then unselecting the
 * ElectricKey controller. A single hint is added when nothing in the suite passed.
 */
using System.Collections.Generic;
using System.Linq;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.DiagnosticTool.Tests.IoBoard;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.Hybrid
{
    internal class TestSuite : TestTreeEntry
    {
        public TestSuite(bool selectWithIoPlatine)
            : base(Resources.Test_Hybrid)
        {
            // The select action goes first and the unselect action goes last, so every hybrid test
            // runs against the selected controller.
            if (selectWithIoPlatine)
            {
                AddChild(new SelectControllerAction(SelectableController.ElectricKey));
            }

            AddChild(new EchoTest());
            // ConnectionInitTest must stay ahead of VersionTest, StatusTest and ClockTest, because
            // those return Skipped unless it has already set HybridInited.
            AddChild(new ConnectionInitTest());
            AddChild(new VersionTest());
            AddChild(new MemoryPartitionTest());
            AddChild(new StatusTest());
            AddChild(new ClockTest());

            if (selectWithIoPlatine)
            {
                AddChild(new UnselectControllerAction());
            }
        }

        protected override void Interprete(List<string> interpretations)
        {
            // The hint is added only if no child, including any select or unselect action, ended
            // as Ok or Success. One passing echo is enough to suppress it.
            if (Children.All(c => c.TotalStatus != TestTreeEntryStatus.Ok &&
                                  c.TotalStatus != TestTreeEntryStatus.Success))
            {
                interpretations.Add(Resources.Interpretation_Hybrid_NoHybrid);
            }
        }
    }
}
