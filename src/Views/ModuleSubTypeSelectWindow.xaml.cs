/*
 * Lists the interaction and wireless variants for the module type already stored in
 * App.SelectedType, then opens MainWindow for the chosen one. Window_Loaded rebuilds the list from
 * disabled heading rows and option rows. Each option row's Tag holds a SelectedModuleType
 * combining the current module type with one variant. Picking a row shows its localized
 * description and enables Select, which writes that tag back to App.SelectedType before showing
 * MainWindow modally. The module type must be set before this window loads, since both
 * Window_Loaded and AddOption read it.
 */
using System.Windows;
using System.Windows.Controls;
using OBRELIA.Util;

namespace OBRELIA.Obdario.DiagnosticTool.Views
{
    /// <summary>
    /// Interaction logic for ModuleSubTypeSelectWindow.xaml
    /// </summary>
    public partial class ModuleSubTypeSelectWindow : Window
    {
        public ModuleSubTypeSelectWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Heading rows are disabled and carry no Tag, unlike the rows AddOption builds.
        /// </summary>
        private void AddCategory(string name)
        {
            LstTypes.Items.Add(
                new ListViewItem { IsEnabled = false, Content = name });
        }

        private void AddOption(string name, InteractionType interaction, WirelessType wireless)
        {
            // The module type is read from App.SelectedType as each row is built, so every option
            // keeps the type chosen in the previous window.
            LstTypes.Items.Add(
                new ListViewItem
                {
                    Content = name,
                    Tag = new SelectedModuleType
                    {
                        ModuleType = (Application.Current as App).SelectedType.ModuleType,
                        InteractionType = interaction,
                        WirelessType = wireless,
                    }
                });
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var moduleType = (Application.Current as App).SelectedType.ModuleType;

            LblModuleType.Content = moduleType.GetEnumDescription();

            // Clearing first keeps a repeated Loaded event from adding the rows twice.
            LstTypes.Items.Clear();

            AddCategory(Properties.Resources.Active);
            AddOption("WiFi b/g", InteractionType.Active, WirelessType.MatchPortBg);
            AddOption("WiFi b/g Pro", InteractionType.Active, WirelessType.MatchPortBgPro);
            AddOption("V6 WiFi", InteractionType.Active, WirelessType.V6WiFi);
            AddOption("V6 Bluetooth", InteractionType.Active, WirelessType.V6Bluetooth);
            // CrashPlusRemote gets only the four Active options above: no Active Bluetooth and no
            // Passive group. Every other type gets five Active and five Passive options.
            if (moduleType != ModuleType.CrashPlusRemote)
            {
                AddOption("Bluetooth", InteractionType.Active, WirelessType.Bluetooth);
                AddCategory(Properties.Resources.Passive);
                AddOption("WiFi b/g", InteractionType.Passive, WirelessType.MatchPortBg);
                AddOption("WiFi b/g Pro", InteractionType.Passive, WirelessType.MatchPortBgPro);
                AddOption("V6 WiFi", InteractionType.Passive, WirelessType.V6WiFi);
                AddOption("V6 Bluetooth", InteractionType.Passive, WirelessType.V6Bluetooth);
                AddOption("Bluetooth", InteractionType.Passive, WirelessType.Bluetooth);
            }
            // The cable row pairs NotApplicable with None, which lstTypes_SelectionChanged shows
            // without an interaction prefix.
            AddCategory("---");
            AddOption(
                Properties.Resources.Cable, InteractionType.NotApplicable, WirelessType.None);
        }

        private void cmdBack_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void cmdSelect_Click(object sender, RoutedEventArgs e)
        {
            var selectedListItem = (ListViewItem)LstTypes.SelectedItem;
            var selectedType = (SelectedModuleType)selectedListItem.Tag;

            (Application.Current as App).SelectedType = selectedType;

            // ShowDialog blocks until MainWindow closes, and this window stays open afterwards.
            var w = new MainWindow { Owner = this };
            w.ShowDialog();
        }

        private void lstTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedListItem = (ListViewItem)LstTypes.SelectedItem;
            var selectedType = (SelectedModuleType)selectedListItem.Tag;

            // For example, a Passive V6WiFi row shows the Passive description, a space, then the
            // V6WiFi description, while the cable row shows only the wireless description.
            LblSelected.Text = selectedType.InteractionType != InteractionType.NotApplicable
                                   ? selectedType.InteractionType.GetLocalizableEnumDescription() + " " +
                                     selectedType.WirelessType.GetLocalizableEnumDescription()
                                   : selectedType.WirelessType.GetLocalizableEnumDescription();
            
            CmdSelect.IsEnabled = true;
        }
    }
}
