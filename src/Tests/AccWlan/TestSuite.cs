/*
 * Builds the AccWlan suite with exactly one child, chosen by how the module is connected.
 */
using OBRELIA.Obdario.DiagnosticTool.Properties;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.AccWlan
{
    /// <summary>
    /// Tests for the AccWlan. 
    /// </summary>
    internal class TestSuite : TestTreeEntry
    {
        public TestSuite(bool testingOverCable)
            : base(Resources.Test_AccWlan,false)
        {
            // Over a cable the version comes from the DTR reset; otherwise it comes from the
            // status command.
            if (testingOverCable)
                AddChild( new BootVersionTest() );
            else
                AddChild(new AccCommandVersionTest());
        }
    }
}
