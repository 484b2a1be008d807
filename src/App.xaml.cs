using System;
using System.Windows;
using log4net.Config;
using OBRELIA.Obdario.DiagnosticTool.Properties;

namespace OBRELIA.Obdario.DiagnosticTool
{
    /// <summary>
    /// The program: it starts with the welcome window and holds the module type the windows work with.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>The selected module type, null until one is known.</summary>
        internal SelectedModuleType SelectedType { get; set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            // logging as configured in the program's config file (MekDiagnosticTool.exe.config)
            XmlConfigurator.Configure();
            SelectedType = LoadLastModuleType();
            base.OnStartup(e);
        }

        /// <summary>
        /// The module type the test window stored for the next program start, null when none was stored.
        /// </summary>
        private static SelectedModuleType LoadLastModuleType()
        {
            ModuleType moduleType;
            InteractionType interactionType;
            WirelessType wirelessType;
            if (!Enum.TryParse(Settings.Default.LastModuleType, out moduleType)
                || !Enum.TryParse(Settings.Default.LastRemoteInteractionType, out interactionType)
                || !Enum.TryParse(Settings.Default.LastWirelessType, out wirelessType))
            {
                return null;
            }
            return new SelectedModuleType { ModuleType = moduleType, InteractionType = interactionType, WirelessType = wirelessType };
        }
    }
}
