/*
 * Keeps an editable list of host strings in LstHosts. The list can be typed into from TxtHost
 * (with the Add button or the Return key), edited by removing one entry or clearing all, loaded
 * from a text file, or saved to one with one host per line. Importing replaces the whole list and
 * rewrites separator characters. OK closes the window with a true dialog result.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace OBRELIA.Obdario.DiagnosticTool.Views
{
    /// <summary>
    /// Interaction logic for ManageHostsWindow.xaml
    /// </summary>
    public partial class ManageHostsWindow : Window
    {
        public ManageHostsWindow()
        {
            InitializeComponent();
        }

        private void cmdAdd_Click(object sender, RoutedEventArgs e)
        {
            // The text is added as it stands, so empty or repeated entries are accepted. Focusing
            // and selecting the box lets the next host be typed straight over the last one.
            LstHosts.Items.Add(TxtHost.Text);
            TxtHost.Focus();
            TxtHost.SelectAll();
        }

        private void cmdClear_Click(object sender, RoutedEventArgs e)
        {
            LstHosts.Items.Clear();
        }

        private void cmdRemove_Click(object sender, RoutedEventArgs e)
        {
            if (LstHosts.SelectedItem != null) LstHosts.Items.Remove(LstHosts.SelectedItem);
        }

        private void cmdImport_Click(object sender, RoutedEventArgs e)
        {
            var d = new Microsoft.Win32.OpenFileDialog();

            if (d.ShowDialog(this).Value)
            {
                // Importing replaces the current list rather than appending to it.
                LstHosts.Items.Clear();

                foreach (var line in System.IO.File.ReadAllLines(d.FileName))
                {
                    // Blank lines are skipped, each ';' becomes '=' and each ',' becomes '_', so
                    // the line "a;b,c" is listed as "a=b_c".
                    if (!string.IsNullOrEmpty(line)) LstHosts.Items.Add(line.Replace(';', '=').Replace(',', '_'));
                }
            }
        }

        private void cmdExport_Click(object sender, RoutedEventArgs e)
        {
            var d  = new Microsoft.Win32.SaveFileDialog();

            if (d.ShowDialog(this).Value)
            {
                // Items are written one per line. Every item was added as a string, so the cast
                // keeps each one's text.
                System.IO.File.WriteAllLines(d.FileName, LstHosts.Items.Cast<object>().Select(item => item as string).ToArray());
            }
        }

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void txtHost_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // The Add handler ignores its arguments, so passing null is harmless. Marking the
                // key handled stops Return from routing any further.
                cmdAdd_Click(sender, null);
                e.Handled = true;
            }
        }
    }
}
