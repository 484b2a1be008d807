/*
 * Stores the module type picked by one of four buttons in App.SelectedType and routes to the next
 * step. BasicSmart skips the variant choice: its interaction and wireless are fixed to
 * NotApplicable and None, and MainWindow opens directly. Every other type gets Unknown
 * placeholders and opens ModuleSubTypeSelectWindow, which reads the module type and replaces
 * SelectedType once a variant is chosen.
 */
using System.Windows;

namespace OBRELIA.Obdario.DiagnosticTool.Views
{
    /// <summary>
    /// Interaction logic for ModuleTypeSelectWindow.xaml
    /// </summary>
    public partial class ModuleTypeSelectWindow : Window
    {
        public ModuleTypeSelectWindow()
        {
            InitializeComponent();
        }

        private void cmdBasicSmart_Click(object sender, RoutedEventArgs e)
        {
            SelectType(ModuleType.BasicSmart);
        }

        /// <summary>
        /// A new SelectedModuleType replaces any earlier one, so values from a previous pass
        /// through these windows do not carry over.
        /// </summary>
        private void SelectType(ModuleType moduleType)
        {
            (Application.Current as App).SelectedType = new SelectedModuleType {ModuleType = moduleType};

            if (moduleType == ModuleType.BasicSmart)
            {
                (Application.Current as App).SelectedType.InteractionType = InteractionType.NotApplicable;
                (Application.Current as App).SelectedType.WirelessType = WirelessType.None;
                
                var w = new MainWindow { Owner = this };
                w.ShowDialog();
            }
            else
            {
                (Application.Current as App).SelectedType.InteractionType = InteractionType.Unknown;
                (Application.Current as App).SelectedType.WirelessType = WirelessType.Unknown;

                // Owner is this window, and ShowDialog blocks here until the variant window and
                // any MainWindow it opens have closed.
                var w = new ModuleSubTypeSelectWindow { Owner = this };
                w.ShowDialog();
            }
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void cmdBasic_Click(object sender, RoutedEventArgs e)
        {
            SelectType(ModuleType.Basic);
        }

        private void cmdCrashPlus_Click(object sender, RoutedEventArgs e)
        {
            SelectType(ModuleType.CrashPlus);
        }

        private void cmdCrashPlusRemote_Click(object sender, RoutedEventArgs e)
        {
            SelectType(ModuleType.CrashPlusRemote);
        }
    }
}
