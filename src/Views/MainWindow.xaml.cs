/*
 * Runs module diagnostics from a WPF window: it builds a test tree from the selected module type
 * and connection inputs, runs it on a background thread, and reports the outcome in a dialog. The
 * UI inputs feed BuildTestTree, which replaces _testTree and the view model's tree each time a
 * connection setting changes, and again just before a run. StartTest disables the controls and
 * starts DoDiagnostics, which marshals every UI change back through Dispatcher.Invoke and clears
 * _diagnosticThread when done. Window size, splitter position, last port and module type are kept
 * in the application settings between runs.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.DiagnosticTool.Tests;
using OBRELIA.Obdario.DiagnosticTool.Util;
using OBRELIA.Obdario.DiagnosticTool.ViewModel;



namespace OBRELIA.Obdario.DiagnosticTool.Views {
    /// <summary>
    /// Test window
    /// </summary>
    public partial class MainWindow {
        // fields
        readonly TestWindowViewModel _viewModel = new TestWindowViewModel();

        /// <summary>
        /// Set by the two start buttons and cleared by Clear; BuildTestTree reads it to choose
        /// between the connectivity-only tree and the full tree.
        /// </summary>
        private bool _connectivityTestOnly;
        /// <summary>
        /// Non-null only while a diagnostic run is in progress; Window_Closing checks it to keep
        /// the window open until the run ends.
        /// </summary>
        private Thread _diagnosticThread;
        /// <summary>
        /// Replaced by every BuildTestTree call; the worker thread, the abort button, the report
        /// commands and the version window all use whichever tree is current.
        /// </summary>
        private TestTreeEntry _testTree;

        /// <summary>
        /// Constructor.
        /// </summary>
        public MainWindow() {
            InitializeComponent();
            DataContext = _viewModel;
            // Empties the tree control when the window is created, so its contents come only from
            // the view model's TestTree.
            TreeTests.Items.Clear();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // add com ports to combobox
            CboSerialPort.Items.Clear();
            // Lists the serial ports present at load time; ports added later appear only after the
            // window is reopened.
            foreach (string port in SerialPort.GetPortNames()) {
                CboSerialPort.Items.Add(port);
            }
            CboSerialPort.SelectedItem = Settings.Default.LastSerialPort;

            // restore application window settings
            MnuContinueWithoutModule.IsChecked = Settings.Default.ContinueTestWithoutModule;
            // Restores the size and splitter position saved by Window_Closed; the splitter value
            // is applied as a pixel width to the first grid column.
            Width = Settings.Default.TestWindow_Width;
            Height = Settings.Default.TestWindow_Height;
            GridSchedule.ColumnDefinitions[0].Width = new GridLength(Settings.Default.TestWindow_SplitterPos);

            // Runs after the checkbox and port are restored, because building the test tree reads
            // both of them.
            ApplyModuleType();
            UpdateStatus(Properties.Resources.StatusIdle);
        }

        /// <summary>
        /// Applies the module type selected in the application: it labels the window, rebuilds the
        /// tree, limits the connection choices and saves the type for the next start.
        /// </summary>
        private void ApplyModuleType() {
            SelectedModuleType moduleType = ((App)Application.Current).SelectedType;

            // display module type
            LblModuleType.Content = moduleType.ToString();
            // update test tree
            BuildTestTree(this, null);

            // adjust the test connection according to the supported wireless technologies
            WirelessType wireless = moduleType.WirelessType;
            // TCP is allowed only for the three WiFi-capable wireless types and for Unknown; for
            // None or Bluetooth, serial is forced on, so BuildTestTree then uses the port as the
            // address.
            RadTcp.IsEnabled = wireless == WirelessType.MatchPortBg
                || wireless == WirelessType.MatchPortBgPro
                || wireless == WirelessType.V6WiFi
                || wireless == WirelessType.Unknown;
            if (!RadTcp.IsEnabled) {
                RadSerial.IsChecked = true;
            }

            // BG pro #3
            GrpTestConfig.Visibility = moduleType.WirelessType == WirelessType.MatchPortBgPro ? Visibility.Visible : Visibility.Collapsed;

            // store the module type for next program start
            Settings.Default.LastModuleType = moduleType.ModuleType.ToString();
            // All three parts of the type are stored as their enum names.
            Settings.Default.LastRemoteInteractionType = moduleType.InteractionType.ToString();
            Settings.Default.LastWirelessType = moduleType.WirelessType.ToString();
            Settings.Default.Save();
        }

        private void cmdStart_Click(object sender, RoutedEventArgs e) {
            // The menu choice is saved when a full test starts, so it survives a restart.
            Settings.Default.ContinueTestWithoutModule = MnuContinueWithoutModule.IsChecked;
            Settings.Default.Save();

            _connectivityTestOnly = false;
            StartTest();
        }

        /// <summary>
        /// Checks that the chosen connection has an address before anything changes; a failed check
        /// shows a message and leaves the controls enabled.
        /// </summary>
        private void StartTest() {
            if (RadSerial.IsChecked == true && string.IsNullOrEmpty(CboSerialPort.Text)) {
                MessageBox.Show(this, Properties.Resources.ComPortEmpty);
                return;
            }
            // A hostname made only of spaces counts as empty.
            if (RadTcp.IsChecked == true && TxtHostname.Text.Trim() == string.Empty) {
                MessageBox.Show(this, Properties.Resources.HostnameEmpty);
                return;
            }
            
            // Rebuilds the tree so the run uses the current inputs and the connectivity flag set
            // by the calling button.
            BuildTestTree(null, null);

            SetControlsEnabled(false);
            PgrStatus.Visibility = Visibility.Visible;
            // at this time the connection data should not be modified so we are safe in this second thread
            if (RadSerial.IsChecked == true) {
                Settings.Default.LastSerialPort = CboSerialPort.Text;
                Settings.Default.Save();
            }
            // The worker runs DoDiagnostics; the controls stay disabled until the run ends and the
            // user presses Clear.
            _diagnosticThread = new Thread(DoDiagnostics);
            _diagnosticThread.Start();
        }

        /// <summary>
        /// True means idle. The view model flag is set on the calling thread, and the controls are
        /// set through the dispatcher so the method works from any thread.
        /// </summary>
        private void SetControlsEnabled(bool stopped) {
            _viewModel.IsIdle = stopped;
            Dispatcher.Invoke(new Action(delegate {
                CmdStart.IsEnabled = stopped;
                CmdStartConnectivityTest.IsEnabled = stopped;
                RadSerial.IsEnabled = stopped;
                CboSerialPort.IsEnabled = stopped;
                RadTcp.IsEnabled = stopped;
                CmdBack.IsEnabled = stopped;
                // Abort is the only control enabled during a run.
                CmdAbort.IsEnabled = !stopped;
                CmdIpAddresses.IsEnabled = stopped;
                TxtHostname.IsEnabled = stopped;
                MnuMain.IsEnabled = stopped;
            }));
        }

        /// <summary>
        /// Runs on the background thread: it executes the tree, records the result in the status
        /// bar, disposes any connection the tests opened, then shows a summary dialog on the UI
        /// thread.
        /// </summary>
        private void DoDiagnostics() {
            // the application language shall only change the UI and not the diagnostic output
            LocaleHelper.SetCurrentThreadLocale();
            
            // The context carries the connection the tests create, so the finally block can
            // dispose it even when Execute throws.
            TestContext context = new TestContext(((App)Application.Current).SelectedType);
            try {
                UpdateStatus(Properties.Resources.StatusTestRunning);

                // ------- do the actual tests -------
                _testTree.Execute(context);

                // ------- finalize -------

                UpdateStatus(Properties.Resources.StatusIdle);
            } catch (Exception e) {
                // An exception only changes the status text; the dialog below still chooses its
                // message from the tree's status.
                UpdateStatus(string.Format(Properties.Resources.StatusException, e.Message));
            } finally {
                // dispose the connection
                if (context.Connection != null) {
                    context.Connection.Dispose();
                }
            }

            // The tree's interpretations are joined one per line; when there are any, a newline
            // and the possible-cause heading go in front, for example two entries give a newline,
            // the heading, then both lines.
            string interpretations = string.Join("\n", _testTree.TotalInterpretation.ToArray());
            if (interpretations.Length > 0) {
                interpretations = "\n" + Properties.Resources.PossibleCause + "\n" + interpretations;
            }

            // Cleared before the dialog is shown, so the window can close once the user has seen
            // the result.
            _diagnosticThread = null;
            Dispatcher.Invoke(new Action(delegate {
                PgrStatus.Visibility = Visibility.Collapsed;
                // Precedence is abort first, then Fail or Exception, then Warning, and anything
                // else counts as success; only the error and warning dialogs include the
                // interpretations.
                if (_testTree.IsAborted) {
                    MessageBox.Show(this, Properties.Resources.TestAborted,
                            Properties.Resources.TestAbortedCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                } else if (_testTree.TotalStatus == TestTreeEntryStatus.Fail
                        || _testTree.TotalStatus == TestTreeEntryStatus.Exception) {
                    MessageBox.Show(this, Properties.Resources.TestErrors + interpretations,
                            Properties.Resources.TestErrorsCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                } else if (_testTree.TotalStatus == TestTreeEntryStatus.Warning) {
                    MessageBox.Show(this, Properties.Resources.TestWarnings + interpretations,
                            Properties.Resources.TestWarningsCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                } else {
                    MessageBox.Show(this, Properties.Resources.TestSuccess,
                            Properties.Resources.TestSuccessCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                // Start and the connection controls stay disabled here; only Clear returns the
                // window to its idle state.
                CmdAbort.IsEnabled = false;
                CmdSaveResult.IsEnabled = true;
                CmdOpenReport.IsEnabled = true;
                CmdClear.IsEnabled = true;
                MnuMain.IsEnabled = true;
            }));
        }

        /// <summary>
        /// Callable from either thread, since the label is set through the dispatcher.
        /// </summary>
        private void UpdateStatus(string message) {
            Dispatcher.Invoke(new Action(delegate {
                LblStatus.Content = message;
            }));
        }

        private void cmdBack_Click(object sender, RoutedEventArgs e) {
            // Setting DialogResult closes the window when it is shown as a dialog.
            DialogResult = false;
        }

        private void treeTests_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            TestTreeEntryViewModel entry = TreeTests.SelectedValue as TestTreeEntryViewModel;
            // Selecting a node shows its details; if nothing is selected, the text box is emptied.
            TxtDetails.Text = entry != null ? entry.Details : string.Empty ;
        }

        /// <summary>
        /// Builds a new tree from the current inputs and gives it to the view model. The address is
        /// the hostname text in TCP mode, otherwise the serial port text.
        /// </summary>
        private void BuildTestTree(object sender, RoutedEventArgs e) {
            BuildTestTreeConfig config = new BuildTestTreeConfig {
                    ModuleType = ((App)Application.Current).SelectedType,
                    Address = RadTcp.IsChecked == true ? TxtHostname.Text : CboSerialPort.Text,
                    TestingViaCable = RadSerial.IsChecked == true,
                    ConnectivityTest = _connectivityTestOnly,
                    ContinueWithoutModule = MnuContinueWithoutModule.IsChecked,
                    HornInterferenceTest = MnuTestHornInterference.IsChecked,
                    IsWithTracerouteTest = _viewModel.IsTracerouteEnabled,
                    // #3: BG pro config password, Unencrypted by intention
                    BgProConfigPassword = TxtBgProConfigPassword.Password
            };
            // The previous tree and its results are dropped here, so calling this after a run
            // discards what can still be saved.
            _testTree = TestSuiteFactory.Build(config);

            // The WiFi test option applies to every wireless type except None and Bluetooth.
            _viewModel.SupportsWifiTest = config.ModuleType.WirelessType != WirelessType.None
                && config.ModuleType.WirelessType != WirelessType.Bluetooth;
            _viewModel.TestTree = new TestTreeEntryViewModel(_testTree, null);
        }

        /// <summary>
        /// Asks the running tree to stop; the worker notices later and shows the aborted dialog, so
        /// the button is disabled to prevent repeated requests.
        /// </summary>
        private void cmdAbort_Click(object sender, RoutedEventArgs e) {
            UpdateStatus(Properties.Resources.StatusAborting);
            CmdAbort.IsEnabled = false;
            _testTree.Abort();
        }

        private void cmdSaveResult_Click(object sender, RoutedEventArgs e) {
            const string FileExt = ".report.html";
            // Saves the current tree as an HTML report at a path chosen by the user; cancelling
            // the dialog writes nothing.
            SaveFileDialog saveFileDialog = new SaveFileDialog {
                OverwritePrompt = true,
                CheckFileExists = false,
                DefaultExt = FileExt,
                Filter = "HTML report (" + FileExt + ")|*" + FileExt,
            };
            if (saveFileDialog.ShowDialog() == true) {
                ReportHelper.Generate(saveFileDialog.FileName, _testTree);
                MessageBox.Show(this, Properties.Resources.ReportSaved);
            }
        }

        /// <summary>
        /// Opens the host list editor seeded from the comma-separated hostname text; blank entries
        /// are skipped, but kept entries are added untrimmed, so "a, b" gives "a" and " b".
        /// </summary>
        private void cmdIpAddresses_Click(object sender, RoutedEventArgs e) {
            ManageHostsWindow win = new ManageHostsWindow {
                Owner = this
            };
            foreach (string hostname in TxtHostname.Text.Split(',')) {
                if (!string.IsNullOrEmpty(hostname.Trim())) {
                    win.LstHosts.Items.Add(hostname);
                }
            }

            // On OK the list is joined back with commas, which raises TextChanged and so rebuilds
            // the tree.
            var result = win.ShowDialog();
            if (result.HasValue && result.Value) {
                TxtHostname.Text = string.Join(",", (from object item in win.LstHosts.Items select item as string).ToArray());
            }
        }

        /// <summary>
        /// Typing a hostname switches to TCP and rebuilds the tree for the new address.
        /// </summary>
        private void txtHostname_TextChanged(object sender, TextChangedEventArgs e) {
            RadTcp.IsChecked = true;
            BuildTestTree(sender, null);
        }

        /// <summary>
        /// Closing the port drop-down switches to serial and rebuilds the tree, even when the port
        /// did not change.
        /// </summary>
        private void cboSerialPort_DropDownClosed(object sender, EventArgs e) {
            RadSerial.IsChecked = true;
            BuildTestTree(sender, null);
        }

        /// <summary>
        /// Returns to the idle state after a run; report commands are disabled again because the
        /// next step rebuilds the tree.
        /// </summary>
        private void cmdClear_Click(object sender, RoutedEventArgs e) {
            SetControlsEnabled(true);
            CmdSaveResult.IsEnabled = false;
            CmdOpenReport.IsEnabled = false;
            CmdClear.IsEnabled = false;

            _connectivityTestOnly = false;
            // Called after SetControlsEnabled(true) so that a module without TCP support disables
            // the TCP option again.
            ApplyModuleType();
        }

        private void mnuExpandAll_Click(object sender, RoutedEventArgs e) {
            _viewModel.TestTree.ExpandAll();
        }

        private void mnuCollapseAll_Click(object sender, RoutedEventArgs e) {
            _viewModel.TestTree.CollapseAll();
        }

        /// <summary>
        /// Imports version definitions into the application settings; the file filter uses the
        /// extension for the selected module type.
        /// </summary>
        private void mnuLoadVersionDefinition_Click(object sender, RoutedEventArgs e) {
            // Begin with the SelectedModuleType
            string fileExt = GetModuleTypeVersionSpecExtension();
            OpenFileDialog dlg = new OpenFileDialog {
                    CheckFileExists = true,
                    DefaultExt = fileExt,
                    Filter = "Version definitions (" + fileExt + ")|*" + fileExt,
            };
            if (dlg.ShowDialog() == true) {
                // Read file
                CustomerVersionSpecs versionSpecs = CustomerVersionSpecs.ReadFromFile(dlg.FileName);
                // Save in app settings
                versionSpecs.SaveToAppSettings();
                MessageBox.Show(this, Properties.Resources.CustomerVersionsFileImported);
            }
        }

        /// <summary>
        /// Exports the version definitions stored in the application settings to a file with the
        /// module-specific extension.
        /// </summary>
        private void mnuSaveVersionDefinition_Click(object sender, RoutedEventArgs e) {
            // Begin with the SelectedModuleType
            string fileExt = GetModuleTypeVersionSpecExtension();
            SaveFileDialog dlg = new SaveFileDialog {
                    OverwritePrompt = true,
                    CheckFileExists = false,
                    DefaultExt = fileExt,
                    Filter = "Version definitions (" + fileExt + ")|*" + fileExt,
            };
            if (dlg.ShowDialog() == true) {
                // Read app settings
                CustomerVersionSpecs versionSpecs = CustomerVersionSpecs.LoadFromAppSettings();
                versionSpecs.WriteToFile(dlg.FileName);
                MessageBox.Show(this, Properties.Resources.CustomerVersionsFileSaved);
            }
        }

        /// <summary>
        /// Uses the versions found by the last test when the tree has a context, otherwise the ones
        /// stored in the settings.
        /// </summary>
        private void mnuReferenceVersions_Click(object sender, RoutedEventArgs e) {
            ApplyVersionsWindow win = new ApplyVersionsWindow {
                    Owner = this, ModuleType = ((App)Application.Current).SelectedType,
                    DeterminedSpecs = (_testTree.Context != null) ? _testTree.Context.VersionSpecs
                    : CustomerVersionSpecs.LoadFromAppSettings(),
            };
            win.ShowDialog();
        }

        /// <summary>
        /// Runs only the connectivity checks; the flag stays set until Clear or a full test resets
        /// it.
        /// </summary>
        private void cmdStartConnectivityTest_Click(object sender, RoutedEventArgs e) {
            _connectivityTestOnly = true;
            StartTest();
        }

        /// <summary>
        /// Writes the report to one fixed temporary file, overwritten each time, and opens it with
        /// the program registered for HTML.
        /// </summary>
        private void cmdOpenReport_Click(object sender, RoutedEventArgs e) {
            string path = Path.Combine(Path.GetTempPath(), "MEKConfigReport.report.html");
            ReportHelper.Generate(path, _testTree);
            System.Diagnostics.Process.Start(path);
        }

        private void Window_Closed(object sender, EventArgs e) {
            // store application window settings
            Settings.Default.TestWindow_Width = Width;
            Settings.Default.TestWindow_Height = Height;
            // Saves the splitter as the first column's width value, which Window_Loaded restores
            // as a pixel width.
            Settings.Default.TestWindow_SplitterPos = GridSchedule.ColumnDefinitions[0].Width.Value;
            Settings.Default.Save();
        }

        /// <summary>
        /// Builds the version file extension from module type, wireless type and interaction type.
        /// For example Basic, Bluetooth and Active give ".basic_bt_act.versionspecs", and CrashPlus
        /// with NotApplicable and an unlisted wireless type gives ".plus.versionspecs".
        /// </summary>
        private string GetModuleTypeVersionSpecExtension() {
            SelectedModuleType selectedModuleType = ((App)Application.Current).SelectedType;
            string fileExt = ".";
            switch (selectedModuleType.ModuleType) {
                case ModuleType.Basic:
                    fileExt += "basic"; break;
                case ModuleType.BasicSmart:
                    fileExt += "smart"; break;
                case ModuleType.CrashPlus:
                    fileExt += "plus"; break;
                case ModuleType.CrashPlusRemote:
                    fileExt += "remote"; break;
                // An unlisted module type skips the suffixes and uses the plain extension.
                default:
                    return ".versionspecs";
            }
            switch (selectedModuleType.WirelessType) {
                case WirelessType.None:
                    switch (selectedModuleType.InteractionType) {
                        case InteractionType.Active:
                            fileExt += "_act"; break;
                        case InteractionType.Passive:
                            fileExt += "_pas"; break;
                        case InteractionType.NotApplicable:
                        default:
                            break;
                    }
                    fileExt += ".versionspecs";
                    break;
                case WirelessType.Bluetooth:
                    // Each wireless case appends its suffix and then jumps to the None case, which
                    // adds the interaction suffix and the ".versionspecs" ending.
                    fileExt += "_bt"; goto case WirelessType.None;
                case WirelessType.MatchPortBg:
                    fileExt += "_bg"; goto case WirelessType.None;
                case WirelessType.MatchPortBgPro:
                    fileExt += "_bgpro"; goto case WirelessType.None;
                case WirelessType.V6WiFi:
                    fileExt += "_v6"; goto case WirelessType.None;
                default:
                    goto case WirelessType.None;
            }
            return fileExt;
        }

        private void Window_Closing(object sender, CancelEventArgs e) {
            // While a run is active, closing aborts it and is cancelled; the user must close again
            // after the run has finished.
            if (_diagnosticThread != null) {
                _testTree.Abort();
                MessageBox.Show(this, Properties.Resources.PleaseWaitTestFinish);
                e.Cancel = true;
            }
        }
    }
}
