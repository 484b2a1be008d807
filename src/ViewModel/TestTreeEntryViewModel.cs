/*
 * Wraps a test-tree step for the tree view, and builds view models for the whole subtree when it
 * is constructed. When a step raises StateChanged, its wrapper reports Name and Details as
 * changed, so bound views read them again. Name shows the caption with the total status, and
 * Details shows the result text followed by the log lines. ExpandAll and CollapseAll spread the
 * expansion state down the subtree.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using OBRELIA.Obdario.DiagnosticTool.Annotations;
using OBRELIA.Obdario.DiagnosticTool.Tests;

namespace OBRELIA.Obdario.DiagnosticTool.ViewModel
{
    /// <summary>
    /// One step of the test tree as the test window shows it; it follows the step's
    /// <see cref="TestTreeEntry.StateChanged"/>, so the tree shows each status while a test runs.
    /// </summary>
    internal class TestTreeEntryViewModel : INotifyPropertyChanged
    {
        private readonly TestTreeEntry _entry;
        private bool _isExpanded;

        /// <param name="entry">The step.</param>
        /// <param name="parent">The view model of the step's parent, null for the root.</param>
        public TestTreeEntryViewModel(TestTreeEntry entry, TestTreeEntryViewModel parent)
        {
            _entry = entry;
            _isExpanded = true;
            // Children are built only once, here, so steps added to the entry later get no view
            // model.
            Children = entry.Children.Select(child => new TestTreeEntryViewModel(child, this)).ToList();
            entry.StateChanged += Entry_StateChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public List<TestTreeEntryViewModel> Children { get; private set; }

        public string Name
        {
            // For example, caption "Connect" with status Fail shows as "Connect [Fail]", since
            // formatting the enum gives its member name.
            get { return string.Format("{0} [{1}]", _entry.Caption, _entry.TotalStatus); }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            // The event is raised on every set, even when the value is unchanged, so ExpandAll and
            // CollapseAll notify each node.
            set { _isExpanded = value; OnPropertyChanged("IsExpanded"); }
        }

        public string Details
        {
            get
            {
                var lines = new List<string>();
                // A step with no result yet shows only its log lines, with no blank first line.
                if (_entry.ResultText != null)
                    lines.Add(_entry.ResultText);
                lines.AddRange(_entry.LogLines);
                return string.Join(Environment.NewLine, lines.ToArray());
            }
        }

        public void ExpandAll()
        {
            IsExpanded = true;
            foreach (TestTreeEntryViewModel child in Children)
                child.ExpandAll();
        }

        public void CollapseAll()
        {
            IsExpanded = false;
            foreach (TestTreeEntryViewModel child in Children)
                child.CollapseAll();
        }

        private void Entry_StateChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("Name");
            OnPropertyChanged("Details");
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
