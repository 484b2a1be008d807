using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.DiagnosticTool.Tests.MatchPortBg.MonitorMode;
using OBRELIA.Obdario.DiagnosticTool.Util;
using OBRELIA.Obdario.Hybrid;
using OBRELIA.Obdario.CrashRemote;
using System;
using OBRELIA.Util;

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
            if (activeModule)
                AddChild(new PingFromMatchPortTest());
            AddChild(new ExitMonitorMode());
            if (selectWithIoPlatine)
                AddChild(new IoBoard.UnselectControllerAction());
            else
                AddChild(new Serial.SetDtrAction(false));
        }
    }

    internal class VersionTest : TestTreeEntry
    {
        public VersionTest()
            : base(Resources.Test_Version, false)
        {
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            string response = MatchPortBgHelper.EnterMode(connection, 'x');
            LogLine(response);
            int i = response.IndexOf("Software version ", StringComparison.Ordinal);
            if (i < 0)
                return new TestResult(TestTreeEntryStatus.Fail, Resources.InvalidResponse);
            response = response.Substring(i + 17);
            int j = response.IndexOf(" \r\n", StringComparison.Ordinal);
            if (j < 0)
                return new TestResult(TestTreeEntryStatus.Fail, Resources.InvalidResponse);
            response = response.Substring(0, j);
            LogLine();
            LogLine(Resources.Version, response);

            Context.VersionSpecs.MatchPortBg = response;

            if (response != Settings.Default.CustomerMatchPortBgFirmware)
            {
                LogLine(Resources.VersionMismatchExpected, Settings.Default.CustomerMatchPortBgFirmware);
                return new TestResult(TestTreeEntryStatus.Warning, Resources.VersionMismatch);
            }
            return new TestResult(TestTreeEntryStatus.Success, response);
        }
    }
}
