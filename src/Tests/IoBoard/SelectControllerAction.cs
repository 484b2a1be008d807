/*
 * Selects the given controller on the IO board connection. If selection throws, the test context
 * is aborted and the exception rethrown, so the entry ends in an exception instead of a result.
 */
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.IoBoard
{
    internal class SelectControllerAction : TestTreeEntry
    {
        private readonly SelectableController _controller;

        public SelectControllerAction(SelectableController controller)
            : base(Resources.Test_Io_SelectController, false)
        {
            _controller = controller;
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            LogLine(Resources.Test_Io_SelectController_Detail);
            try
            {
                connection.SelectController(_controller);
            }
            catch (System.Exception)
            {
                // Abort is called before rethrowing so the context is marked even though the
                // exception leaves this method.
                Context.Abort();
                throw;
            }
            return new TestResult(TestTreeEntryStatus.Success, Resources.OK);
        }
    }
}
