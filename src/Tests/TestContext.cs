/*
 * Holds the state that the steps of one test run share. This is the chosen module type, the
 * connection a connect step stores for later steps, the system baud rate, an IP address, the
 * current CS3 profile, a flag for hybrid setup, and version specs read from the app settings.
 * Abort only ever sets IsAborted to true.
 */
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Util;

namespace OBRELIA.Obdario.DiagnosticTool.Tests
{
    internal class TestContext
    {
        public TestContext(SelectedModuleType selectedModule)
        {
            SelectedModule = selectedModule;
            IsAborted = false;
            Connection = null;
            MekmIp = null;
            CurrentCs3Profile = null;
            HybridInited = false;
            VersionSpecs = CustomerVersionSpecs.LoadFromAppSettings();
        }


        internal SelectedModuleType SelectedModule { get; private set; }
        internal bool IsAborted { get; private set; }

        internal IoControllerConnection Connection { get; set; }
        internal int SystemBaudrate { get; set; }
        internal string MekmIp { get; set; }
        internal int? CurrentCs3Profile { get; set; }
        internal bool HybridInited { get; set; }
        internal CustomerVersionSpecs VersionSpecs { get; set; }

        public void Abort()
        {
            IsAborted = true;
        }

        /// <summary>
        /// The clone starts from the constructor, so it loads the version specs from the app
        /// settings once more, and then the initializer replaces them with this context's
        /// VersionSpecs.
        /// </summary>
        public TestContext Clone()
        {
            return new TestContext(SelectedModule)
                {
                    IsAborted = IsAborted,
                    Connection = Connection,
                    MekmIp = MekmIp,
                    CurrentCs3Profile = CurrentCs3Profile,
                    HybridInited = HybridInited,
                    VersionSpecs = VersionSpecs
                };
        }
    }
}
