/*
 * Checks the module's status reply, which must start with "OK:" and contain four fields separated
 * by ";": ST, HW, ER and CHS. Each is parsed as hex and logged. Bit 0 of ST is shown as the crash
 * flag. A field whose key is not where it is expected gives a Fail. A non-zero error code gives a
 * Fail once all four fields have been logged.
 */
using System;
using System.Globalization;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.CrashRemote
{
    /// <summary>
    /// Test that checks the output of the Status command for syntax errors and valid
    /// content.
    /// </summary>
    internal class StatusTest : TestTreeEntry
    {
        public StatusTest()
            : base(Resources.Test_Cs3_ReadStatus,false)
        {
        }

        public override TestResult Perform( IoControllerConnection connection )
        {
            String status = connection.Cs3ReadStatus();
            // Any reply without the "OK:" prefix skips the parsing and goes to the invalid
            // response branch at the end.
            if (status.StartsWith( "OK:" ))
            {
                // Drops the first four characters (the "OK:" prefix and one more) and the last
                // character. For example, "OK:xST:01;HW:0A;ER:00;CHS:1F2Ey" becomes
                // "ST:01;HW:0A;ER:00;CHS:1F2E", which splits into four parts.
                String[] parts = status.Substring( 4, status.Length - 5 ).Split(';');

                // The fields are read by position, so a key in the wrong order fails even if all
                // four keys are present.
                if (!parts[0].StartsWith( "ST:" ))
                {
                    return new TestResult(TestTreeEntryStatus.Fail,Resources.UnexpectedKey);
                }
                // The text after "ST:" is read as hex; for example "ST:03" gives 3.
                uint state = UInt32.Parse(parts[0].Substring(3),NumberStyles.HexNumber);
                // Only bit 0 is read here: 3 (binary 11) shows the crash as on, and 2 (binary 10)
                // shows it as off.
                bool crash = (state & 1) != 0;
                LogLine( String.Format( Resources.Cs3_StatusWithInterpretation, state, crash ? Resources.On : Resources.Off ) );

                if (!parts[1].StartsWith( "HW:" ))
                {
                    return new TestResult(TestTreeEntryStatus.Fail,Resources.UnexpectedKey);
                }
                uint hardware = UInt32.Parse(parts[1].Substring(3),NumberStyles.HexNumber);
                LogLine( String.Format( Resources.Cs3_Hardware, hardware ) );

                // As with ST and HW, the position is checked before the value is parsed.
                if (!parts[2].StartsWith( "ER:" ))
                {
                    return new TestResult(TestTreeEntryStatus.Fail,Resources.UnexpectedKey);
                }
                uint errorCode = UInt32.Parse(parts[2].Substring(3),NumberStyles.HexNumber);
                // The error code is logged together with a no-error or error label chosen by
                // whether it is zero.
                LogLine( String.Format( Resources.Cs3_ErrorCodeWithInterpretation,errorCode,
                         errorCode == 0 ? Resources.NoError : Resources.Error) );

                if (!parts[3].StartsWith( "CHS:" ))
                {
                    return new TestResult(TestTreeEntryStatus.Fail,Resources.UnexpectedKey);
                }
                // Substring(4) skips the four characters of "CHS:", where the other keys skip
                // three.
                uint checksum = UInt32.Parse(parts[3].Substring(4),NumberStyles.HexNumber);
                LogLine( String.Format( Resources.Cs3_Checksum, checksum ) );

                // The error code is checked only after all four fields have been logged, so the
                // log shows the whole status even when the test fails.
                if (errorCode != 0)
                {
                    return new TestResult(TestTreeEntryStatus.Fail,Resources.Cs3_ErrorCodeUnequalZero);
                }


                return new TestResult( TestTreeEntryStatus.Success, Resources.OK );
            }
            // The raw reply is logged so the invalid response can be inspected.
            LogLine( status );
            return new TestResult( TestTreeEntryStatus.Fail, Resources.InvalidResponse );
        }
    }
}
