/*
 * Lists each public property of CustomerVersionSpecs, showing the reference value from the app
 * settings next to the determined value. The owner must set ModuleType and DeterminedSpecs before
 * the window loads. Applying saves the determined specs to the app settings and rebuilds the list,
 * so the reference column then shows them.
 */
using System.Linq;
using System.Windows;
using OBRELIA.Obdario.DiagnosticTool.Util;

namespace OBRELIA.Obdario.DiagnosticTool.Views
{
    /// <summary>
    /// Shows the reference versions beside the versions the last test determined, and makes the
    /// determined ones the new reference.
    /// </summary>
    public partial class ApplyVersionsWindow : Window
    {
        public ApplyVersionsWindow()
        {
            InitializeComponent();
        }

        internal SelectedModuleType ModuleType { get; set; }

        internal CustomerVersionSpecs DeterminedSpecs { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LblModuleType.Content = ModuleType.ToString();
            ShowVersions();
        }

        private void ShowVersions()
        {
            CustomerVersionSpecs reference = CustomerVersionSpecs.LoadFromAppSettings();
            // Reflection picks up any property added to CustomerVersionSpecs and shows its name as
            // the part.
            LstVersions.ItemsSource = typeof(CustomerVersionSpecs).GetProperties()
                .Select(part => new
                    {
                        Part = part.Name,
                        Reference = part.GetValue(reference, null),
                        Determined = part.GetValue(DeterminedSpecs, null)
                    })
                .ToList();
        }

        private void cmdApply_Click(object sender, RoutedEventArgs e)
        {
            DeterminedSpecs.SaveToAppSettings();
            ShowVersions();
        }
    }
}
