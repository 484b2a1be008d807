/*
 * Puts the MatchPort b/g steps into one node of the test tree. The flag selectWithIoPlatine picks
 * both the opening step and the closing step: IO board selection and unselection, or DTR set and
 * cleared. So the closing step always undoes the opening one.
 */
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.DiagnosticTool.Tests.MatchPortBg.MonitorMode;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.MatchPortBg
{
    internal class TestSuite : TestTreeEntry
    {
        public TestSuite(bool selectWithIoPlatine, bool activeModule)
            : base(Resources.Test_Bg, false)
        {
            if (selectWithIoPlatine)
                AddChild(new IoBoard.SelectControllerAction(SelectableController.MatchPortBg));
            else
                AddChild(new Serial.SetDtrAction(true));
            AddChild(new VersionTest());
            AddChild(new EnterMonitorMode());
            AddChild(new ReadConfigTest());
            // The ping from the MatchPort is added only for active modules, and it runs before the
            // exit step.
            if (activeModule)
                AddChild(new PingFromMatchPortTest());
            AddChild(new ExitMonitorMode());
            if (selectWithIoPlatine)
                AddChild(new IoBoard.UnselectControllerAction());
            else
                AddChild(new Serial.SetDtrAction(false));
        }
    }
}
