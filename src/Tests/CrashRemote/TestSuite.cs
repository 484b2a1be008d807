/*
 * Builds the CrashRemote test sequence and interprets its results. The read-only tests run between
 * an optional controller select and unselect. TriggerCrashTest and HornInterferenceTest are added
 * after that, depending on the constructor flags. Interprete checks the pattern of child results.
 * If every real test failed, it adds a cable-broken hint. If only TriggerCrashTest failed, it adds
 * a different hint. Either way it then hands over to the base implementation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Tests.IoBoard;
using OBRELIA.Obdario.DiagnosticTool.Util;
using OBRELIA.Obdario.Hybrid;
using log4net;
using OBRELIA.Obdario.DiagnosticTool.Properties;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.CrashRemote
{
    internal class TestSuite : TestTreeEntry
    {

        public TestSuite(bool ioBoardSelection, bool skipTriggerCrashTest, bool hornTest)
            : base(Resources.Test_Cs3,false)
        {
            // When the board is selected here, it is unselected again right after ReadStatistics,
            // before the crash and horn tests.
            if (ioBoardSelection)
                AddChild( new SelectControllerAction( SelectableController.Cs3 ) );
            AddChild(new VersionTest());
            AddChild(new StatusTest());
            // ReadInfoTest must stay before ReadCurrentProfileTest, because it saves the profile
            // number that test needs.
            AddChild(new ReadInfoTest());
            AddChild(new ReadCurrentProfileTest());
            AddChild(new LastLogEntryTest());
            AddChild(new ReadStatistics());
            if (ioBoardSelection)
                AddChild( new UnselectControllerAction() );
            // The crash trigger test is added only when it is not skipped.
            if (!skipTriggerCrashTest)
                AddChild(new TriggerCrashTest());
            if (hornTest)
                AddChild(new HornInterferenceTest());
        }

        /// <summary>
        /// In case the Version, Status and ReadCurrentProfile tests return a fail status, this
        /// may hint to the ioboard (over which all commands are issued) not working as expected.
        /// </summary>
        /// <param name="interpretations"></param>
        protected override void Interprete( List<string> interpretations )
        {
            // A fully successful suite gets no extra interpretation, and base.Interprete is not
            // called in that case.
            if (TotalStatus == TestTreeEntryStatus.Success)
                return;

            // Select and unselect actions are ignored, so this holds when every real test ended as
            // Warning or Fail; the result of the selection actions does not matter.
            if ( Children.All( c => c.TotalStatus != TestTreeEntryStatus.Success 
                    || c is SelectControllerAction || c is UnselectControllerAction ) )
            {
                interpretations.Add( Resources.Interpretation_Cs3_CableBroken);
            }
            else if ( Children.Any(c=>c is TriggerCrashTest) )
            {
                // This holds only if TriggerCrashTest failed and every other child, including the
                // select and unselect actions and any horn test, succeeded. A Warning from
                // TriggerCrashTest does not qualify.
                if (Children.All(
                    c => (c is TriggerCrashTest && c.TotalStatus == TestTreeEntryStatus.Fail) ||
                    (!(c is TriggerCrashTest) && c.TotalStatus == TestTreeEntryStatus.Success)))
                {
                    interpretations.Add(Resources.Interpretation_Cs3_Cs3HybridBroken);
                }
            }
            // The base interpretations are added after any suite-specific hint.
            base.Interprete(interpretations);
        }

    }
}
