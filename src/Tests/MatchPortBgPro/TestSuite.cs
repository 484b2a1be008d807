using OBRELIA.Obdario.DiagnosticTool.Tests.IoBoard;
using OBRELIA.Obdario.DiagnosticTool.Tests.Serial;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.MatchPortBgPro
{
    /// <summary>
    /// Test suite for MatchPort BG Pro testing with the following modules:
    /// - IPB PC (BG Pro)
    /// </summary>
    internal class TestSuite : TestTreeEntry
    {
        /// <summary>
        /// Create new test suite for MatchPort BG Pro devices.
        /// </summary>
        /// <param name="selectWithIoPlatine">true if module is selected via IO platine,
        /// false if module can be reached via DTR</param>
        /// <param name="activeModule">true if module is active (= initiates the communication),
        /// false if module is passive (= awaits communication of the controller)</param>
        /// <param name="configPassword">Password needed by the MatchPort Pro to access its administration interface.
        /// null if no password is needed.</param>
        public TestSuite(bool selectWithIoPlatine, bool activeModule, string configPassword)
            : base(Properties.Resources.Test_BgPro, false)
        {
            // The module is selected either through the IO platine or by DTR. The closing step
            // below must use the same mechanism.
            if (selectWithIoPlatine)
            {
                AddChild(new SelectControllerAction(SelectableController.MatchportBgPro));
            }
            else
            {
                AddChild(new SetDtrAction(true));
            }
            // Every test between Enter and ExitMonitorMode relies on the monitor mode entered
            // here.
            AddChild(new EnterMonitorMode(configPassword));
            AddChild(new VersionTest());
            AddChild(new ReadConfigTest());
            if (activeModule)
            {
                // Only an active module starts communication, so the ping runs only for it.
                AddChild(new PingFromMatchPortProTest());
            }
            AddChild(new ExitMonitorMode());
            // Mirrors the selection above to release the module.
            if (selectWithIoPlatine)
            {
                AddChild(new UnselectControllerAction());
            }
            else
            {
                AddChild(new SetDtrAction(false));
            }
        }
    }
}
