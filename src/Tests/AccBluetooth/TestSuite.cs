/*
 * Groups the AccBluetooth tests; over a cable it holds only the boot version test, and otherwise
 * it has no children.
 */
using OBRELIA.Obdario.DiagnosticTool.Properties;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.AccBluetooth
{
    /// <summary>
    /// Tests for the AccBluetooth.  
    /// </summary>
    internal class TestSuite : TestTreeEntry
    {
        public TestSuite(bool testingOverCable)
            : base(Resources.Test_AccBluetooth, false)
        {
            // When testing is not over a cable, no child is added and the suite stays empty.
            if (testingOverCable)
                AddChild( new BootVersionTest() );

        }
    }
}
