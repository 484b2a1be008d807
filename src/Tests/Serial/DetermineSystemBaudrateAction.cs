/*
 * Finds the baud rate the module is running at by trying 9600 and then 115200. With an IO board it
 * resets the board and waits for its "Id:[" line; otherwise it waits for a module address reply.
 * The first rate that works is stored in Context.SystemBaudrate for RestoreSystemBaudrate.
 */
using System;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Util;
using OBRELIA.Obdario.Hybrid;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.Serial
{
    class DetermineSystemBaudrateAction : TestTreeEntry
    {
        private readonly SelectedModuleType _moduleType;

        public DetermineSystemBaudrateAction(SelectedModuleType moduleType) 
            : base(Properties.Resources.Test_DetectSystemBaudrate)
        {
            _moduleType = moduleType;
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            if (connection.SerialPort == null)
            {
                // Detection needs direct access to the port's BaudRate, so a missing port throws.
                throw new Exception("Serial port property not set");
            }

            if (_moduleType.HasIoBoard)
            {
                // we need to reset here so that we can be sure to receive an answer to the reset
                connection.ResetIoController();
            }

            // The order matters: 9600 is tried first, and detection stops at the first rate that
            // answers. If neither answers, the port is left at 115200.
            foreach (var baud in new[] { 9600, 115200 })
            {
                connection.SerialPort.BaudRate = baud;

                if (_moduleType.HasIoBoard)
                {
                    // The input buffer is cleared before each attempt, so bytes received at the
                    // previous rate cannot produce a false match.
                    connection.ClearInBuffer();
                    // send a reset after changing the baud rate to check if module ID will be returned
                    connection.DtrReset();

                    // The reply is collected over a fixed interval, then searched for the same
                    // "Id:[" marker that VersionsTest extracts.
                    var response = connection.ReadEverythingForInterval(5);
                    if (response.Contains("Id:["))
                    {
                        Context.SystemBaudrate = baud;
                        return new TestResult(TestTreeEntryStatus.Success, string.Format(Properties.Resources.BpsWithUnit, baud));
                    }
                }
                else
                {
                    // Without an IO board, a GetModuleAddress call that returns counts as success.
                    // A ResponseTimeoutException moves on to the next rate; other exceptions leave
                    // the method.
                    try
                    {
                        connection.GetModuleAddress();
                        Context.SystemBaudrate = baud;
                        // This result text is the plain number, while the IO-board branch formats
                        // it with a unit.
                        return new TestResult(TestTreeEntryStatus.Success, baud.ToString());
                    }
                    catch (ResponseTimeoutException)
                    {
                    }
                }
            }

            // When both rates fail, Context.SystemBaudrate is not assigned here.
            return new TestResult(TestTreeEntryStatus.Fail, Properties.Resources.AutoDetect_Error);
        }
    }
}
