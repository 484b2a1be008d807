/*
 * Opens the named serial port and installs a new IoControllerConnection on it in
 * Context.Connection, with three command tries. The connection passed to Perform is not used. If
 * opening fails, the exception message is logged, the run is aborted through Context and the
 * result is Fail. Interprete then adds a port-open hint.
 */
using System;
using System.Collections.Generic;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.Hybrid;
using log4net;
using System.IO.Ports;


namespace OBRELIA.Obdario.DiagnosticTool.Tests.Serial
{
    internal class OpenPortAction : TestTreeEntry
    {
        /// <summary>
        /// Set once by the constructor and used as the port name when Perform runs.
        /// </summary>
        private readonly string _serialPortName;
        public OpenPortAction(string serialPortName)
            : base(Properties.Resources.Serial_Open,false)
        {
            _serialPortName = serialPortName;
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            try
            {
                // Only the port name is set; every other port setting keeps the SerialPort
                // default.
                SerialPort port = new SerialPort(_serialPortName);
                port.Open();

                // Replaces the shared connection, so tests after this action use this port.
                // MaxCommandTries starts at 3 here, which TriggerCrashTest raises for a time and
                // then restores.
                Context.Connection = new IoControllerConnection(port) { MaxCommandTries = 3 };

                return new TestResult(TestTreeEntryStatus.Success,Properties.Resources.OK);
            }
            catch (Exception x)
            {
                LogLine(x.Message);
                // Any exception, including an invalid or busy port name, aborts the rest of the
                // run, not just this entry.
                Context.Abort();
                return new TestResult(TestTreeEntryStatus.Fail, Properties.Resources.Error);
            }


        }

        /// <summary>
        /// base.Interprete is not called, so only the port-open hint can be added for this entry.
        /// </summary>
        protected override void Interprete(List<string> interpretations)
        {
            if (TotalStatus == TestTreeEntryStatus.Fail)
            {
                interpretations.Add(Properties.Resources.ComPortOpenError);
            }
        }
    }
}
