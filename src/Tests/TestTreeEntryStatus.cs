/*
 * Status values of a test-tree step; Pending is member 0 and so the default.
 */
namespace OBRELIA.Obdario.DiagnosticTool.Tests
{
    public enum TestTreeEntryStatus
    {
        Pending,
        Running,
        Success,
        Ok,
        Warning,
        Fail,
        Exception
    }
}
