/*
 * Lets the user choose a serial port, runs module-type detection on a background thread and shows
 * the result. Clicking Detect locks the controls through SetActive(true) and starts a worker
 * thread that calls Detect. The worker stores the detected type or the error text in shared
 * fields, then calls SetActive(false) on the UI thread to display it. Progress events are passed
 * to a label through the Dispatcher. Closing is refused while detection runs.
 */
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using System.Windows;
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.DiagnosticTool.Util;
using log4net;

namespace OBRELIA.Obdario.DiagnosticTool.Views
{
	/// <summary>
	/// Interaction logic for AutoDetectWindow.xaml
	/// </summary>
	public partial class AutoDetectWindow : Window
	{
		/// <summary>
		/// Exception text from the last failed run; when null, the generic AutoDetect_Error
		/// resource is shown instead.
		/// </summary>
		string _autoDetectErrorMessage;
		string _comPortToTest;
		/// <summary>
		/// True while the worker thread runs; Window_Closing reads it.
		/// </summary>
		bool _isActive;
		static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		SelectedModuleType _moduleType;

		public AutoDetectWindow()
		{
			InitializeComponent();
			LblProgress.Content = string.Empty;
		}

		void SetActive(bool isDetectionActive)
		{
			_isActive = isDetectionActive;
			CboSerialPort.IsEnabled = !isDetectionActive;
			CmdCancel.IsEnabled = !isDetectionActive;
			// Enabled only when idle and a module type was found.
			CmdUseDetected.IsEnabled = !isDetectionActive && _moduleType != null;
			CmdDetect.IsEnabled = !isDetectionActive;

			ProgressBar.IsIndeterminate = isDetectionActive;
			if (!isDetectionActive)
			{
				LblProgress.Content = string.Empty;
				LblDetectedData.Content = _moduleType?.ToString() ?? Properties.Resources.ErrorNoModule;
				if (_moduleType == null)
				{
					LblDetectedData.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 163, 163));
					MessageBox.Show(this, _autoDetectErrorMessage ?? Properties.Resources.AutoDetect_Error, Properties.Resources.ErrorNoModule, MessageBoxButton.OK, MessageBoxImage.Error);
				}
				else
					LblDetectedData.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 167, 255, 167));

			}
		}

		private void cmdDetect_Click(object sender, RoutedEventArgs e)
		{
			if (string.IsNullOrEmpty(CboSerialPort.Text))
			{
				MessageBox.Show(this, Properties.Resources.ComPortEmpty);
				return;
			}
			_comPortToTest = CboSerialPort.Text;
			// Read on the UI thread because the worker thread cannot touch WPF controls.
			string bgProPassword = TxtBgProPassword.Password;
			Settings.Default.LastSerialPort = _comPortToTest;
			SetActive(true);
			Thread th = new Thread(() =>
			{
				LocaleHelper.SetCurrentThreadLocale();
				var autoDetect = new ModuleTypeAutoDetect();
				autoDetect.ProgressMessage += autoDetect_ProgressMessage;
				// Cleared so a failed run does not show the previous run's result.
				_moduleType = null;
				_autoDetectErrorMessage = null;
				try
				{
					_moduleType = autoDetect.Detect(_comPortToTest, bgProPassword);
				}
				catch (Exception ex)
				{
					Log.Warn("Error while autodetect", ex);
					_autoDetectErrorMessage = ex.Message;
				}
				// Invoke is synchronous, so the worker waits here until SetActive returns,
				// including any error message box it opens.
				Dispatcher.Invoke(new Action<bool>(SetActive), false);
			});
			th.Start();
		}

		void autoDetect_ProgressMessage(object sender, ProgressEventArgs e)
		{
			// Progress is raised on the worker thread, so the label update is moved to the UI
			// thread.
			Dispatcher.Invoke(new Action(() => LblProgress.Content = e.Message));
		}

		private void cmdUseDetected_Click(object sender, RoutedEventArgs e)
		{
			var app = Application.Current as App;
			app.SelectedType = _moduleType;
			DialogResult = true;

		}

		private void cmdCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;

		}


		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			CboSerialPort.Items.Clear();
			foreach (string s in SerialPort.GetPortNames())
			{
				CboSerialPort.Items.Add(s);
			}
			CboSerialPort.SelectedItem = Properties.Settings.Default.LastSerialPort;
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			if (_isActive)
			{
				MessageBox.Show(this, Properties.Resources.PleaseWaitAutoDetectFinish);
				e.Cancel = true;
			}
		}
	}
}
