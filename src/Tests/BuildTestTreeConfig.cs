namespace OBRELIA.Obdario.DiagnosticTool.Tests
{
    /// <summary>
    /// What the test window asks <see cref="TestSuiteFactory.Build"/> to test.
    /// </summary>
    internal class BuildTestTreeConfig
    {
        /// <summary>
        /// Set by the test window before Build is called; Build reads these values to choose which
        /// suites and tests to add.
        /// </summary>
        public SelectedModuleType ModuleType { get; set; }

        /// <summary>Serial port name, or the TCP/IP hosts as "host[=caption], host2, ..."</summary>
        public string Address { get; set; }

        public bool TestingViaCable { get; set; }

        public bool ConnectivityTest { get; set; }

        public bool ContinueWithoutModule { get; set; }

        public bool HornInterferenceTest { get; set; }

        public bool IsWithTracerouteTest { get; set; }

        public string BgProConfigPassword { get; set; }
    }
}
