namespace OBRELIA.Obdario.DiagnosticTool.Tests.IoBoard
{
    /// <summary>
    /// Test suite for three IO boards. This test always needs the I/O platine.
    /// The following I/O boards are tested: Crash Remote 3, Crash Remote 4 (without metering function)
    /// and Crash Remote 4 (with metering function)
    /// </summary>
    internal class TestSuite : TestTreeEntry
    {
        public TestSuite(bool continueWithoutModule, bool isWithCrashRemote)
            : base(Properties.Resources.Test_Io, false)
        {
            // The restart is added before the boot sequence test, so the boot checks follow a
            // fresh reset.
            AddChild(new RestartAction());
            AddChild(new BootsequenceTest(continueWithoutModule, isWithCrashRemote));
        }
    }
}
