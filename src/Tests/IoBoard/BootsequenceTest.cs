/*
 * Groups the boot-sequence child tests: always the versions test, plus the clock check when a
 * crash remote is present. It also decides what their outcome means. Unless running without a
 * module is allowed, a run where no child succeeded aborts the whole test context. A run where
 * every child failed or threw is reported as a missing module instead of the default
 * interpretation.
 */
using System.Collections.Generic;
using System.Linq;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.DiagnosticTool.Tests.IoBoard.Bootsequence;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.IoBoard
{
    internal class BootsequenceTest : TestTreeEntry
    {
        private readonly bool _continueWithoutModule;

        public BootsequenceTest(bool continueWithoutModule, bool isWithCrashRemote)
            : base(Resources.Test_Io_BootSequence, false)
        {
            _continueWithoutModule = continueWithoutModule;
            AddChild(new VersionsTest());
            if (isWithCrashRemote)
            {
                AddChild(new SetCs3ClockTest());
            }
        }

        internal override void Execute(TestContext context)
        {
            // base.Execute runs the children first, so their statuses are final when checked
            // below.
            base.Execute(context);
            if (!_continueWithoutModule)
            {
                //check if the communication has been successful
                if (Children.All(c => c.TotalStatus != TestTreeEntryStatus.Success))
                {
                    // Triggered when no child reached Success; for example, one Warning child plus
                    // one Fail child still aborts.
                    Context.Abort();
                }
            }
        }

        /// <summary>
        /// Show special interpretation for missing module answer
        /// </summary>
        /// <param name="interpretations"></param>
        protected override void Interprete(List<string> interpretations)
        {
            //if all tests failed or aborted
            if (!_continueWithoutModule)
            {
                // Stricter than the abort check: a child ending in Warning keeps the default
                // interpretation, even though the context was aborted.
                if (Children.All(c => c.TotalStatus == TestTreeEntryStatus.Exception ||
                                      c.TotalStatus == TestTreeEntryStatus.Fail))
                {
                    interpretations.Add(Resources.Interpretation_NoModuleConnected);
                    // Returning here skips the base interpretation, so the missing-module message
                    // is the only one added.
                    return;
                }
            }

            //default otherswise
            base.Interprete(interpretations);
        }
    }
}
