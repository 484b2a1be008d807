/*
 * Switches the serial port to a fixed baud rate as a test-tree action. It does not change
 * Context.SystemBaudrate, so RestoreSystemBaudrate can later switch back to the detected rate.
 */
using System;
using OBRELIA.Obdario.CrashRemote;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.Serial
{
    class ChangeBaudrateAction : TestTreeEntry
    {
        private readonly int _newBaudrate;

        /// <summary>
        /// The displayed label includes the target rate, for example the change-baud text formatted
        /// with 115200.
        /// </summary>
        public ChangeBaudrateAction(int newBaudrate)
            : base(string.Format(Properties.Resources.Serial_ChangeBaudTo, newBaudrate), isActionNotTest: true)
        {
            _newBaudrate = newBaudrate;
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            // Without a serial port there is nothing to change, so the method throws instead of
            // returning a result.
            if (connection.SerialPort == null)
            {
                throw new Exception("Serial port property not set");
            }

            // switch serial port baudrate to new value
            connection.SerialPort.BaudRate = _newBaudrate;

            return new TestResult(TestTreeEntryStatus.Success, Properties.Resources.OK);
        }
    }
}
