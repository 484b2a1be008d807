using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using log4net;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.Hybrid;
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Util.Logging;

namespace OBRELIA.Obdario.DiagnosticTool.Tests
{
    /// <summary>
    /// A node of the test tree. Execute runs this node's Perform, then its children, then collects
    /// interpretations. Nodes that only group steps keep the default Perform.
    /// </summary>
    public class TestTreeEntry
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private TestTreeEntryStatus _status;
        private readonly List<string> _interpretation;

        public TestTreeEntry(string caption, bool isActionNotTest = false)
        {
            Caption = caption;
            IsActionNotTest = isActionNotTest;
            ResultText = null;
            Children = new List<TestTreeEntry>();
            LogLines = new List<string>();
            _status = TestTreeEntryStatus.Pending;
            IsAborted = false;
            Context = null;
            _interpretation = new List<string>();
        }

        internal TestContext Context { get; set; }

        public string Caption { get; private set; }

        public bool IsActionNotTest { get; private set; }

        public string ResultText { get; private set; }

        public DateTime TestStart { get; private set; }

        public DateTime TestEnd { get; private set; }

        public virtual List<string> TotalInterpretation
        {
            get { return _interpretation; }
        }

        public List<TestTreeEntry> Children { get; private set; }

        /// <summary>
        /// True only for the multi-address root built by TestSuiteFactory; it lets children run in
        /// parallel on cloned contexts.
        /// </summary>
        public bool ChildrenAreIndependent { private get; set; }

        public List<string> LogLines { get; private set; }

        public bool IsAborted { get; private set; }

        /// <summary>
        /// Priority: Exception, Fail, Running, Warning, then Success. Success needs this node and
        /// every child at Success; any other mix, including Ok, gives Pending. It is recomputed
        /// over the whole subtree on every read.
        /// </summary>
        public TestTreeEntryStatus TotalStatus
        {
            get
            {
                if (Children.Count > 0)
                {
                    if (Children.Any(x => x.TotalStatus == TestTreeEntryStatus.Exception) || _status == TestTreeEntryStatus.Exception)
                        return TestTreeEntryStatus.Exception;
                    if (Children.Any(x => x.TotalStatus == TestTreeEntryStatus.Fail) || _status == TestTreeEntryStatus.Fail)
                        return TestTreeEntryStatus.Fail;
                    if (Children.Any(x => x.TotalStatus == TestTreeEntryStatus.Running) || _status == TestTreeEntryStatus.Running)
                        return TestTreeEntryStatus.Running;
                    if (Children.Any(x => x.TotalStatus == TestTreeEntryStatus.Warning) || _status == TestTreeEntryStatus.Warning)
                        return TestTreeEntryStatus.Warning;
                    if (Children.All(x => x.TotalStatus == TestTreeEntryStatus.Success) && _status == TestTreeEntryStatus.Success)
                        return TestTreeEntryStatus.Success;
                    return TestTreeEntryStatus.Pending;
                }
                return _status;
            }
        }

        public event EventHandler StateChanged;

        /// <summary>
        /// Any exception from Perform becomes status Exception; children still run afterwards.
        /// </summary>
        internal virtual void Execute(TestContext context)
        {
            Log.DebugFormat("Begin {0}", GetType().Name);
            Context = context;
            TestStart = DateTime.Now;
            _status = TestTreeEntryStatus.Running;
            TriggerStateChanged(this, null);

            try
            {
                TestResult testResult = Perform(context.Connection);
                _status = testResult.Status;
                ResultText = testResult.ResultText;
            }
            catch (ObdarioIOException ex)
            {
                _status = TestTreeEntryStatus.Exception;
                if (ex is ConnectionClosedException)
                {
                    LogLine(Resources.ConnectionClosedUnexpectedly);
                }
                else
                {
                    if (ex is ObdarioProtocolException)
                    {
                        ObdarioProtocolExceptionType messageType = ((ObdarioProtocolException) ex).ExceptionType;
                        switch (messageType)
                        {
                            case ObdarioProtocolExceptionType.Echo:
                                LogLine(Resources.WrongEcho);
                                break;
                            case ObdarioProtocolExceptionType.Cs2:
                                LogLine(Resources.WrongCs2);
                                break;
                            default:
                                LogLine(messageType.ToString());
                                break;
                        }
                    }
                    else
                    {
                        if (ex is ResponseTimeoutException)
                            LogLine(Resources.InvalidOrNoResponse);
                    }
                }
                if (ex.Buffer != null)
                    LogLine(Resources.Buffer, LogHelper.BytesToHexString(ex.Buffer));
                else
                    LogLine(Resources.NoResponse);
                ResultText = Resources.Error;
            }
            catch (Exception ex)
            {
                Log.InfoFormat("Exception during test step: " + ex);
                LogLine("{0}", ex.Message);
                _status = TestTreeEntryStatus.Exception;
                ResultText = Resources.Error;
            }
            TriggerStateChanged(this, null);
            // After a failure, wait and drop late bytes so they are not read as the next step's
            // response.
            if (_status == TestTreeEntryStatus.Exception || _status == TestTreeEntryStatus.Fail)
            {
                if (context.Connection != null)
                {
                    Thread.Sleep(500);
                    context.Connection.ClearInBuffer();
                }
            }

            // Dependent children run one at a time on the shared context. Independent children may
            // run concurrently.
            var childrenToRun = Children.AsParallel();
            if (!ChildrenAreIndependent)
                childrenToRun = childrenToRun.WithDegreeOfParallelism(1);
            var cancelSource = new CancellationTokenSource();

            try {
                childrenToRun.WithCancellation(cancelSource.Token).ForAll(child =>
                {
                    // Checked only before a child starts; a running child is not interrupted.
                    // Aborting this node stops any children. Aborting the context stops only
                    // dependent ones.
                    if (IsAborted || (context.IsAborted && !ChildrenAreIndependent))
                    {
                        cancelSource.Cancel();
                        return;
                    }

                    // Cloning keeps one subtree's values, such as MekmIp, from reaching another.
                    // Sharing lets earlier steps hand values to later ones.
                    TestContext childContext = ChildrenAreIndependent ? context.Clone() : context;
                    child.Execute(childContext);
                    TriggerStateChanged(this, null);
                });
            }
            catch (System.OperationCanceledException)
            {}

            // Runs after the children, so the base version can gather their interpretations into
            // this node's list.
            Interprete(_interpretation);
            foreach (string interpretation in _interpretation)
                LogLine(interpretation);
            TestEnd = DateTime.Now;
        }

        /// <summary>
        /// Marks this node and all descendants; takes effect at the next child boundary.
        /// </summary>
        public void Abort()
        {
            IsAborted = true;
            foreach (TestTreeEntry entry in Children)
            {
                entry.Abort();
            }
        }

        /// <summary>
        /// Default for grouping nodes: success with no result text.
        /// </summary>
        public virtual TestResult Perform(IoControllerConnection connection)
        {
            return new TestResult(TestTreeEntryStatus.Success, null);
        }

        protected virtual void Interprete(List<string> interpretations)
        {
            // child-interpretations are taken over automatically
            foreach (TestTreeEntry entry in Children)
                entry.Interprete(interpretations);
        }

        /// <summary>
        /// Child state changes are re-raised as this node's event, so one handler at the root sees
        /// the whole tree.
        /// </summary>
        public void AddChild(TestTreeEntry entry)
        {
            entry.StateChanged += TriggerStateChanged;
            Children.Add(entry);
            TriggerStateChanged(this, null);
        }

        /// <summary>
        /// Builds a nested HTML list recursively; Pending and Running get an empty class.
        /// </summary>
        public string ToHtml()
        {
            string result = string.Empty;
            string resultClass = string.Empty;
            switch (TotalStatus)
            {
                case TestTreeEntryStatus.Fail:
                case TestTreeEntryStatus.Exception:
                    resultClass = "fail";
                    break;
                case TestTreeEntryStatus.Warning:
                    resultClass = "warning";
                    break;
                case TestTreeEntryStatus.Success:
                    resultClass = "success";
                    break;
                default:
                    break;
            }

            result += string.Format("<li><span class=\"{0}\">{1} [{2}]</span>", resultClass, Caption, TotalStatus);

            // An inner list is written only when there is text, log lines or children to show.
            if (ResultText != null || LogLines.Count > 0 || Children.Count > 0)
            {
                result += "<ul>\n";

                if (ResultText != null || LogLines.Count > 0)
                {
                    result += "<li>\n";
                    if (ResultText != null)
                    {
                        result += ResultText;
                    }
                    result += "<br/>\n";
                    result += DetailsToHtml();
                    result += "</li>\n";
                }

                result = Children.Aggregate(result, (current, child) => current + child.ToHtml());
                result += "</ul>\n";
            }
            result += "</li>\n";
            return result;
        }
        protected virtual string DetailsToHtml()
        {
            return string.Join("<br/>", LogLines);
        }

        /// <summary>
        /// The original sender is dropped; listeners always get this node.
        /// </summary>
        private void TriggerStateChanged(object sender, EventArgs e)
        {
            if (StateChanged != null)
                StateChanged(this, e);
        }

        protected void LogLine()
        {
            LogLines.Add(string.Empty);
        }

        /// <summary>
        /// The format always goes through string.Format, even without args, so literal braces must
        /// be doubled.
        /// </summary>
        protected void LogLine(string format, params object[] args)
        {
            Log.InfoFormat(format,args);
            LogLines.Add(string.Format(format, args));
        }
    }
}
