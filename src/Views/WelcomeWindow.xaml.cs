/*
 * Start screen that enables a shortcut button from the application's last selected module type and
 * sends the user on through modal child windows: manual type selection, auto-detection that opens
 * the test window only on success, the test window directly, or a saved HTML report. Each child
 * window is owned by this one and shown modally.
 */
using Microsoft.Win32;
using System.Diagnostics;
using System.Windows;

namespace OBRELIA.Obdario.DiagnosticTool.Views
{
    /// <summary>
    /// Interaction logic for WelcomeWindow.xaml
    /// </summary>
    public partial class WelcomeWindow : Window
    {
        public WelcomeWindow()
        {
            InitializeComponent();
            Init();
        }
        private void Init()
        {
            // The shortcut is enabled only when the application is App and already holds a
            // selected type; otherwise it shows a dash and stays disabled.
            if (Application.Current is App app && app.SelectedType != null)
            {
                CmdUseLastModuleType.Content = app.SelectedType.ToString();
                CmdUseLastModuleType.IsEnabled = true;
                return;
            }
            CmdUseLastModuleType.Content = "-";
            CmdUseLastModuleType.IsEnabled = false;
        }
        private void cmdSelectManual_Click(object sender, RoutedEventArgs e)
        {
            var window = new ModuleTypeSelectWindow()
            {
                Owner = this,
            };
            window.ShowDialog();
        }
        private void ProceedToTestWindow()
        {
            var window = new MainWindow()
            {
                Owner = this,
            };
            window.ShowDialog();
        }

        private void cmdUseLastModuleType_Click(object sender, RoutedEventArgs e)
        {
            ProceedToTestWindow();
        }

        private void cmdAutoDetect_Click(object sender, RoutedEventArgs e)
        {
            var window = new AutoDetectWindow()
            {
                Owner = this,
            };
            // Any result other than true skips the test window.
            if (window.ShowDialog() == true)
            {
                ProceedToTestWindow();
            }
        }

        private void cmdOpenReport_Click(object sender, RoutedEventArgs e)
        {
            // One extension sets both the default and the filter, so the dialog lists only files
            // ending in .report.html.
            string extension = ".report.html";
            var open = new OpenFileDialog()
            {
                CheckFileExists = true,
                DefaultExt = extension,
                Filter = $"Version definitions ({extension})|*{extension}",
            };
            if (open.ShowDialog() == true)
            {
                Process.Start(open.FileName);
            }
        }
    }
}
