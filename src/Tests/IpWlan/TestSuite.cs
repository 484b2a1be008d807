using System.Collections.Generic;
using System.Linq;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.IpWlan
{
    /// <summary>
    /// Test suite for IpWlan-MEKs with the following modules:
    /// - IDT OEM MCU 1 (MEK)
    /// - IDT OEM 60 (MEK1)
    /// - IDT OEM DSP III (MEK2)
    /// </summary>
    internal class TestSuite : TestTreeEntry
    {
        public TestSuite() : base(Properties.Resources.Test_IpWlan, false)
        {
            AddChild(new AccCommandVersionTest());
        }

        protected override void Interprete(List<string> interpretations)
        {
            //Check ACC communication successful
            if (Children.All(c => c.TotalStatus == TestTreeEntryStatus.Fail ||
                                  c.TotalStatus == TestTreeEntryStatus.Exception))
            {
                // The no-connection hint is added as well as the default interpretation, not
                // instead of it.
                interpretations.Add(Properties.Resources.Interpretation_IpWlan_NoConnection);
            }

            base.Interprete(interpretations);
        }
    }
}
