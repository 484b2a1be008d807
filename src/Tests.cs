using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using log4net;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Tests.AccBluetooth;
using OBRELIA.Obdario.DiagnosticTool.Tests.AccWlan;
using OBRELIA.Obdario.DiagnosticTool.Tests.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Tests.Hybrid;
using OBRELIA.Obdario.DiagnosticTool.Tests.IoBoard;
using OBRELIA.Obdario.DiagnosticTool.Tests.IpWlan;
using OBRELIA.Obdario.DiagnosticTool.Tests.MatchPortBg;
using OBRELIA.Obdario.DiagnosticTool.Tests.MatchPortBgPro;
using OBRELIA.Obdario.DiagnosticTool.Tests.Serial;
using OBRELIA.Obdario.DiagnosticTool.Tests.V6;
using OBRELIA.Obdario.DiagnosticTool.Tests.WiFi;
using OBRELIA.Obdario.DiagnosticTool.Util;
using OBRELIA.Obdario.Hybrid;
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.DiagnosticTool.Tests.MatchPortBg.MonitorMode;
using OBRELIA.Util;
using OBRELIA.Util.Logging;

namespace OBRELIA.Obdario.DiagnosticTool.Tests
{
    internal class TestContext
    {
        public TestContext(SelectedModuleType selectedModule)
        {
            SelectedModule = selectedModule;
            IsAborted = false;
            Connection = null;
            MekmIp = null;
            CurrentCs3Profile = null;
            HybridInited = false;
            VersionSpecs = CustomerVersionSpecs.LoadFromAppSettings();
        }


        internal SelectedModuleType SelectedModule { get; private set; }
        internal bool IsAborted { get; private set; }

        internal IoControllerConnection Connection { get; set; }
        internal int SystemBaudrate { get; set; }
        internal string MekmIp { get; set; }
        internal int? CurrentCs3Profile { get; set; }
        internal bool HybridInited { get; set; }
        internal CustomerVersionSpecs VersionSpecs { get; set; }

        public void Abort()
        {
            IsAborted = true;
        }

        public TestContext Clone()
        {
            return new TestContext(SelectedModule)
                {
                    IsAborted = IsAborted,
                    Connection = Connection,
                    MekmIp = MekmIp,
                    CurrentCs3Profile = CurrentCs3Profile,
                    HybridInited = HybridInited,
                    VersionSpecs = VersionSpecs
                };
        }
    }

    static class TestSuiteFactory
    {
        public static TestTreeEntry Build(BuildTestTreeConfig config)
        {
            TestTreeEntry testTree = new RootTestEntry(config.ModuleType.ToString());
            if (config.Address.Contains(","))
            {
                testTree.ChildrenAreIndependent = true;
                foreach (string addrPair in config.Address.Split(','))
                {
                    string subtreeAddr = addrPair.Trim();
                    if (!string.IsNullOrEmpty(subtreeAddr))
                    {
                        string subtreeCaption = subtreeAddr;
                        string[] tokens = subtreeAddr.Split(new[] {'='}, 2);
                        if (tokens.Length == 2 && !string.IsNullOrEmpty(tokens[1].Trim()))
                        {
                            subtreeAddr = tokens[0];
                            subtreeCaption = tokens[1];
                        }

                        var subtree = new TestTreeEntry(subtreeCaption);
                        AddSingleTest(subtree, subtreeAddr, config);
                        testTree.AddChild(subtree);
                    }
                }
            }
            else
            {
                AddSingleTest(testTree, config.Address, config);
            }

            return testTree;
        }

        private static void AddSingleTest(TestTreeEntry testTree, string address, BuildTestTreeConfig config)
        {
            // Connect
            if (config.TestingViaCable)
            {
                testTree.AddChild(new OpenPortAction(address));
                testTree.AddChild(new DetermineSystemBaudrateAction(config.ModuleType));
            }
            else if (config.ModuleType.WirelessType == WirelessType.MatchPortBg || config.ModuleType.WirelessType == WirelessType.MatchPortBgPro
                || config.ModuleType.WirelessType == WirelessType.V6WiFi || config.ModuleType.WirelessType == WirelessType.Unknown)
            {
                testTree.AddChild(new PingTest(address));
                testTree.AddChild(new TcpConnectTest(address));
            }

            if (!config.ConnectivityTest)
            {
                if (config.ModuleType.HasIoBoard && config.TestingViaCable)
                    testTree.AddChild(new IoBoard.TestSuite(config.ContinueWithoutModule, config.ModuleType.ModuleType == ModuleType.CrashPlusRemote));
                if (config.ModuleType.HasIoBoard)
                {
                    if (!config.TestingViaCable)
                        testTree.AddChild(new IpWlan.TestSuite());
                    if (config.ModuleType.ModuleType == ModuleType.CrashPlusRemote)
                        testTree.AddChild(new CrashRemote.TestSuite(config.TestingViaCable, !config.TestingViaCable, config.HornInterferenceTest));
                }
                else if (config.ModuleType.IsAccWiFi)
                    testTree.AddChild(new AccWlan.TestSuite(config.TestingViaCable));
                else if (config.ModuleType.WirelessType == WirelessType.Bluetooth && config.ModuleType.IsActive)
                    testTree.AddChild(new AccBluetooth.TestSuite(config.TestingViaCable));
            }

            testTree.AddChild(new Hybrid.TestSuite(config.ModuleType.HasIoBoard && config.TestingViaCable));

            if (config.ModuleType.WirelessType == WirelessType.V6WiFi && !config.ConnectivityTest && !config.TestingViaCable && config.IsWithTracerouteTest && config.ModuleType.IsActive)
                testTree.AddChild(new TracerouteMekmSshTest(address));
            if (!config.ConnectivityTest && config.TestingViaCable)
            {
                if (config.ModuleType.IsAnyMatchPort)
                {
                    testTree.AddChild(new ChangeBaudrateAction(9600));
                    if (config.ModuleType.WirelessType == WirelessType.MatchPortBg)
                        testTree.AddChild(new MatchPortBg.TestSuite(config.ModuleType.HasIoBoard, config.ModuleType.IsActive));
                    if (config.ModuleType.WirelessType == WirelessType.MatchPortBgPro)
                        testTree.AddChild(new MatchPortBgPro.TestSuite(config.ModuleType.HasIoBoard, config.ModuleType.IsActive, config.BgProConfigPassword));
                    testTree.AddChild(new RestoreSystemBaudrate());
                }
                else if (config.ModuleType.IsV6)
                {
                    testTree.AddChild(new WiredTestSuite(config.ModuleType.WirelessType, config.IsWithTracerouteTest, config.ModuleType.IsActive));
                }
                if (config.ModuleType.ModuleType == ModuleType.CrashPlusRemote)
                    testTree.AddChild(new IoBoard.RestartAction());
            }
        }
    }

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

        public bool ChildrenAreIndependent { private get; set; }

        public List<string> LogLines { get; private set; }

        public bool IsAborted { get; private set; }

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
            if (_status == TestTreeEntryStatus.Exception || _status == TestTreeEntryStatus.Fail)
            {
                if (context.Connection != null)
                {
                    Thread.Sleep(500);
                    context.Connection.ClearInBuffer();
                }
            }

            var childrenToRun = Children.AsParallel();
            if (!ChildrenAreIndependent)
                childrenToRun = childrenToRun.WithDegreeOfParallelism(1);
            var cancelSource = new CancellationTokenSource();

            try {
                childrenToRun.WithCancellation(cancelSource.Token).ForAll(child =>
                {
                    if (IsAborted || (context.IsAborted && !ChildrenAreIndependent))
                    {
                        cancelSource.Cancel();
                        return;
                    }

                    TestContext childContext = ChildrenAreIndependent ? context.Clone() : context;
                    child.Execute(childContext);
                    TriggerStateChanged(this, null);
                });
            }
            catch (System.OperationCanceledException)
            {}

            Interprete(_interpretation);
            foreach (string interpretation in _interpretation)
                LogLine(interpretation);
            TestEnd = DateTime.Now;
        }

        public void Abort()
        {
            IsAborted = true;
            foreach (TestTreeEntry entry in Children)
            {
                entry.Abort();
            }
        }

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

        public void AddChild(TestTreeEntry entry)
        {
            entry.StateChanged += TriggerStateChanged;
            Children.Add(entry);
            TriggerStateChanged(this, null);
        }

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

        private void TriggerStateChanged(object sender, EventArgs e)
        {
            if (StateChanged != null)
                StateChanged(this, e);
        }

        protected void LogLine()
        {
            LogLines.Add(string.Empty);
        }

        protected void LogLine(string format, params object[] arg0)
        {
            Log.InfoFormat(format,arg0);
            LogLines.Add(string.Format(format, arg0));
        }
    }

    public class TestResult
    {
        public TestResult(TestTreeEntryStatus status, string resultText)
        {
            Status = status;
            ResultText = resultText;
        }

        public TestTreeEntryStatus Status { get; private set; }

        public string ResultText { get; private set; }

        public static TestResult Ok = new TestResult(TestTreeEntryStatus.Success, Resources.OK);
    }
}
