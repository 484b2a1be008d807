using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.DiagnosticTool.Util;
using OBRELIA.Obdario.CrashRemote;
using System;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.MatchPortBg.MonitorMode
{
    class EnterMonitorMode : TestTreeEntry
    {
        public EnterMonitorMode()
            : base(Resources.Test_Bg_EnterMonitor, false)
        {
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            try
            {
                MatchPortBgHelper.EnterMode(connection, 'z');
            }
            catch (Exception)
            {
                // A failure to enter monitor mode aborts the whole run before rethrowing, since
                // the config tests after it need this mode.
                Context.Abort();
                throw;
            }
            return new TestResult(TestTreeEntryStatus.Success, Resources.OK);
        }
    }
}
