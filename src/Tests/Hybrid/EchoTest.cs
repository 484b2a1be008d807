/*
 * Writes four fixed bytes and expects the same four back, as a basic round-trip check of the
 * serial link. Both directions are logged in hex.
 */
using System;
using System.Linq;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Util.Logging;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.Hybrid
{
    internal class EchoTest : TestTreeEntry
    {
        public EchoTest()
            : base(Resources.Test_Echo)
        {
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            // Hybridboard echoes everything, even transponder ID messages
            var writeBuffer = new byte[]{0x01, 0x02, 0x03, 0x04};
            connection.Write(writeBuffer, 0, writeBuffer.Length);
            
            var readBuffer = new byte[writeBuffer.Length];
            // ReadExact asks for exactly as many bytes as were written. Whatever the connection
            // does on a short or missing reply decides the outcome before the comparison runs.
            connection.ReadExact(readBuffer, 0, readBuffer.Length);

            LogLine("> " + LogHelper.BytesToHexString(writeBuffer, 0, writeBuffer.Length));
            LogLine("< " + LogHelper.BytesToHexString(readBuffer, 0, readBuffer.Length));

            // SequenceEqual compares byte by byte in order, so a reordered or altered echo counts
            // as Fail just like a wrong byte.
            if (writeBuffer.SequenceEqual(readBuffer))
            {
                return new TestResult(TestTreeEntryStatus.Success, Resources.OK);
            }
            else
            {
                return new TestResult(TestTreeEntryStatus.Fail, Resources.Transitor_InvalidResponse);
            }
        }
    }
}
