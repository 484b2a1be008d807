namespace OBRELIA.Obdario.DiagnosticTool.Util
{
    /// <summary>
    /// The identification of a Crash Remote, see <see cref="CrashRemoteHelper.ParseIdString"/>.
    /// </summary>
    class CrashRemoteId
    {
        /// <summary>
        /// Kept as strings; no format is checked here.
        /// </summary>
        public string SerialNo { get; set; }
        public string Version { get; set; }
        public string Date { get; set; }
    }
}
