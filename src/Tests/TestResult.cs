/*
 * Pairs a step's status with the text shown as its result. Ok is one shared instance with status
 * Success and the OK text, which is read when the class is initialized.
 */
using OBRELIA.Obdario.DiagnosticTool.Properties;

namespace OBRELIA.Obdario.DiagnosticTool.Tests
{
    public class TestResult
    {
        public TestResult(TestTreeEntryStatus status, string resultText)
        {
            Status = status;
            ResultText = resultText;
        }

        public TestTreeEntryStatus Status { get; private set; }

        public string ResultText { get; private set; }

        public static TestResult Ok = new TestResult(TestTreeEntryStatus.Success, Resources.OK);
    }
}
