/*
 * Holds the test window's bindable state: the idle flag, whether the traceroute and WiFi test
 * options apply, and the root of the shown test tree. Each setter stores the value and raises
 * PropertyChanged with the property's name, even when the value is unchanged, so bindings read it
 * again.
 */
using System.ComponentModel;
using OBRELIA.Obdario.DiagnosticTool.Annotations;

namespace OBRELIA.Obdario.DiagnosticTool.ViewModel
{
    /// <summary>
    /// View model of the test window (<see cref="Views.MainWindow"/>).
    /// </summary>
    internal class TestWindowViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts true, so the window counts as idle before anything sets it.
        /// </summary>
        private bool _isIdle = true;
        private bool _isTracerouteEnabled;
        private bool _supportsWifiTest;
        private TestTreeEntryViewModel _testTree;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsIdle
        {
            get { return _isIdle; }
            set { _isIdle = value; OnPropertyChanged("IsIdle"); }
        }

        public bool IsTracerouteEnabled
        {
            get { return _isTracerouteEnabled; }
            set { _isTracerouteEnabled = value; OnPropertyChanged("IsTracerouteEnabled"); }
        }

        public bool SupportsWifiTest
        {
            get { return _supportsWifiTest; }
            set { _supportsWifiTest = value; OnPropertyChanged("SupportsWifiTest"); }
        }

        public TestTreeEntryViewModel TestTree
        {
            get { return _testTree; }
            // Replacing the tree notifies only once. Changes inside the tree come through each
            // TestTreeEntryViewModel's own PropertyChanged.
            set { _testTree = value; OnPropertyChanged("TestTree"); }
        }

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
