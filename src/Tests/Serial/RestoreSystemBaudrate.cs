/*
 * Sets the serial port back to Context.SystemBaudrate, undoing an earlier ChangeBaudrateAction.
 */
using System;
using OBRELIA.Obdario.CrashRemote;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.Serial
{
    internal class RestoreSystemBaudrate : TestTreeEntry
    {
        public RestoreSystemBaudrate() : base(Properties.Resources.Serial_RestoreSystemBaud, isActionNotTest: true)
        {}

        public override TestResult Perform(IoControllerConnection connection)
        {
            // The rate comes from Context.SystemBaudrate, which DetermineSystemBaudrateAction sets
            // only on success. Otherwise whatever value the context already holds is used.
            if (connection.SerialPort == null)
            {
                throw new Exception("Serial port property not set");
            }

            // restore serial port baudrate to original value
            connection.SerialPort.BaudRate = Context.SystemBaudrate;

            return new TestResult(TestTreeEntryStatus.Success, Properties.Resources.OK);
        }
    }
}
