/*
 * Opens the MatchPort BG Pro's command interface through the helper using the configured password,
 * then sends "enable" and waits for the enable prompt. A required or wrong password aborts the
 * test context and gives an Exception result. A password that was never asked for gives only a
 * Warning. A timeout aborts the context and rethrows.
 */
using System;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.DiagnosticTool.Util;
using OBRELIA.Obdario.Hybrid;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.MatchPortBgPro
{
    internal class EnterMonitorMode : TestTreeEntry
    {
        private readonly String _configPassword;

        public EnterMonitorMode(String configPassword) : base(Resources.Test_Bg_EnterMonitor, false)
        {
            _configPassword = configPassword;
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            try
            {
                MatchPortBgProHelper.EnterMode(connection, _configPassword);
                
                connection.WriteString("enable\r");
                // Later tests wait for this same "(enable)##" prompt, so they start from the
                // enable level.
                connection.WaitFor("(enable)##");

                return new TestResult(TestTreeEntryStatus.Success, Resources.OK);
            }
            catch (SocketPasswordRequiredException)
            {
                //in case of an error interrupt the testing
                Context.Abort();
                return new TestResult(TestTreeEntryStatus.Exception, Resources.PasswordRequired);
            }
            catch (SocketPasswordWrongException)
            {
                //in case of an error interrupt the testing
                Context.Abort();
                return new TestResult(TestTreeEntryStatus.Exception, Resources.PasswordWrong);
            }
            catch (NoSocketPasswortConfiguredException)
            {
                // Unlike the two password errors, the context is not aborted here.
                return new TestResult(TestTreeEntryStatus.Warning, Resources.PasswordNotAsked);
            }
            catch (ResponseTimeoutException)
            {
                // The context is aborted before the timeout propagates, as with the password
                // errors, but the exception is kept.
                Context.Abort();
                throw;
            }
        }
    }
}
