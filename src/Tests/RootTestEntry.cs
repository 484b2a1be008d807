namespace OBRELIA.Obdario.DiagnosticTool.Tests
{
    /// <summary>
    /// The root of a test tree, named after the module type under test.
    /// </summary>
    public class RootTestEntry : TestTreeEntry
    {
        /// <summary>
        /// Holds only a caption; the factory adds the children, and the inherited Perform reports
        /// success.
        /// </summary>
        public RootTestEntry(string caption)
            : base(caption)
        {
        }
    }
}
