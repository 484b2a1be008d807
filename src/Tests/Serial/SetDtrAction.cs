/*
 * Sets one control-line state on the connection as a test-tree action, and always reports Success.
 */
using OBRELIA.Obdario.CrashRemote;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.Serial
{
    internal class SetDtrAction : TestTreeEntry
    {
        private readonly bool _value;

        public SetDtrAction(bool value) 
            : base(Properties.Resources.Test_SetDtrAction)
        {
            _value = value;
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            // The stored value is written to the connection's RtsEnable property.
            connection.RtsEnable = _value;
            return new TestResult(TestTreeEntryStatus.Success, Properties.Resources.OK);
        }
    }
}
