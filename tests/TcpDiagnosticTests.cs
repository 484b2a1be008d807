/*
 * Checks the diagnostics over TCP/IP. Most tests start a module on their own 127.0.0.x address and
 * build a tree with TestSuiteFactory from the type and address. They execute it and inspect
 * statuses, results and logs through StandIn's Step, Steps and Log. Some tests skip the factory:
 * they build one suite and run it over the IoControllerConnection that Connect opens to port
 * 10001. One of these answers with a hand-written TcpListener that damages each reply. Reference
 * versions are set in the shared Settings before a run, so version steps compare the module's
 * answers against them.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.DiagnosticTool.Tests;
using OBRELIA.Obdario.DiagnosticTool.Tests.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Tests.WiFi;
using OBRELIA.Obdario.Hybrid;
using OBRELIA.Obdario.Hybrid.CommandSets;
using Xunit;
using static OBRELIA.Obdario.DiagnosticTool.UnitTests.StandIn;

namespace OBRELIA.Obdario.DiagnosticTool.UnitTests
{
    /// <summary>The diagnostics over TCP/IP, built and run as the test window does.</summary>
    public class TcpDiagnosticTests
    {
        private static readonly SelectedModuleType CrashPlusRemote = Type(ModuleType.CrashPlusRemote, InteractionType.Active, WirelessType.V6WiFi);

        /// <summary>
        /// Builds and executes a tree with a fresh context and returns only the tree; tests that
        /// inspect the context build their own.
        /// </summary>
        private static TestTreeEntry Diagnose(SelectedModuleType type, string address, bool connectivityTest = false)
        {
            TestTreeEntry tree = TestSuiteFactory.Build(new BuildTestTreeConfig
                {
                    ModuleType = type, Address = address, ConnectivityTest = connectivityTest
                });
            tree.Execute(new TestContext(type));
            return tree;
        }

        [Fact]
        public void CrashPlusRemoteFullDiagnostic()
        {
            // The reference CS3 version V2.0.9 differs from the V2.1.0 the module reports
            // (asserted below), which yields the one Warning.
            Settings.Default.CustomerHybridTypeVersion = "MEK-CPR 3.12";
            Settings.Default.CustomerIpWlanAccVersion = "E107IPxx";
            Settings.Default.CustomerCrashRemoteVersion = "V2.0.9";
            using (Start("127.0.0.11", CrashPlusRemote))
            {
                TestTreeEntry tree = TestSuiteFactory.Build(new BuildTestTreeConfig { ModuleType = CrashPlusRemote, Address = "127.0.0.11" });
                var context = new TestContext(CrashPlusRemote);
                tree.Execute(context);

                // The expected order of the top-level children is ping, connect, IP-WLAN, CS3,
                // then Hybrid.
                Assert.Equal(new[] { typeof(PingTest), typeof(TcpConnectTest), typeof(Tests.IpWlan.TestSuite), typeof(Tests.CrashRemote.TestSuite), typeof(Tests.Hybrid.TestSuite) },
                    tree.Children.Select(child => child.GetType()));
                // context.VersionSpecs holds what the module reported during the run, not the
                // reference settings.
                Assert.Equal("E107IPxx", context.VersionSpecs.IpWlanAcc);
                Assert.Equal("V2.1.0", context.VersionSpecs.CrashRemote);
                Assert.Equal("MEK-CPR 3.12", context.VersionSpecs.HybridTypeVersion);
                // the CS3 version differs from the reference: a warning that names the expected one
                var cs3Version = Step<Tests.CrashRemote.VersionTest>(tree);
                Assert.Equal(TestTreeEntryStatus.Warning, cs3Version.TotalStatus);
                Assert.Contains("V2.0.9", Log(cs3Version));
                // Only leaves are checked, because a suite's TotalStatus reflects its children;
                // every leaf except the CS3 version must succeed.
                Assert.All(Steps(tree).Where(step => step.Children.Count == 0 && step != cs3Version),
                    step => Assert.Equal(TestTreeEntryStatus.Success, step.TotalStatus));
                Assert.Equal(101, Step<ReadStatistics>(tree).LogLines.Count);
                // The single Warning leaf makes the root's total Warning rather than Success.
                Assert.Equal(TestTreeEntryStatus.Warning, tree.TotalStatus);
            }
        }

        [Fact]
        public void CrashPlusWifiDiagnosticReadsTheAccWlanVersion()
        {
            SelectedModuleType crashPlus = Type(ModuleType.CrashPlus, InteractionType.Active, WirelessType.MatchPortBg);
            Settings.Default.CustomerAccWlanVersion = "ACC-WLAN V1.05";
            using (Start("127.0.0.12", crashPlus))
            {
                TestTreeEntry tree = Diagnose(crashPlus, "127.0.0.12");

                var accWlan = Step<Tests.AccWlan.TestSuite>(tree);
                Assert.Equal(TestTreeEntryStatus.Success, accWlan.TotalStatus);
                // The ACC command version step puts the version string itself into ResultText.
                Assert.Equal("ACC-WLAN V1.05", Step<Tests.AccWlan.AccCommandVersionTest>(tree).ResultText);
                Assert.Equal(TestTreeEntryStatus.Success, Step<Tests.Hybrid.TestSuite>(tree).TotalStatus);
            }
        }

        [Fact]
        public void ConnectivityTestPingsConnectsAndTestsTheHybridOnly()
        {
            using (Start("127.0.0.13", CrashPlusRemote))
            {
                // With the connectivity flag, the tree holds only ping, connect and the Hybrid
                // suite.
                TestTreeEntry tree = Diagnose(CrashPlusRemote, "127.0.0.13", true);

                Assert.Equal(new[] { typeof(PingTest), typeof(TcpConnectTest), typeof(Tests.Hybrid.TestSuite) },
                    tree.Children.Select(child => child.GetType()));
                Assert.Equal(TestTreeEntryStatus.Success, tree.Children[0].TotalStatus);
                Assert.Equal(TestTreeEntryStatus.Success, tree.Children[1].TotalStatus);
                Assert.Equal("1234", Step<Tests.Hybrid.ConnectionInitTest>(tree).ResultText);
            }
        }

        [Fact]
        public void SeveralHostsAreTestedInIndependentSubtrees()
        {
            using (Start("127.0.0.14", CrashPlusRemote, options => options.HybridVersion = "MEK-CPR 3.12"))
            using (Start("127.0.0.15", CrashPlusRemote, options => options.HybridVersion = "MEK-CPR 4.01"))
            {
                // Hosts are comma-separated, each as address=caption; every host becomes one child
                // captioned with the text after '='.
                TestTreeEntry tree = Diagnose(CrashPlusRemote, "127.0.0.14=A, 127.0.0.15=B", true);

                Assert.Equal(new[] { "A", "B" }, tree.Children.Select(child => child.Caption));
                // Each subtree talks only to its own module, so each one logs a different hybrid
                // version.
                Assert.Contains("MEK-CPR 3.12", Log(Step<Tests.Hybrid.VersionTest>(tree.Children[0])));
                Assert.Contains("MEK-CPR 4.01", Log(Step<Tests.Hybrid.VersionTest>(tree.Children[1])));
            }
        }

        [Fact]
        public void AbortLeavesTheLaterStepsPending()
        {
            using (Start("127.0.0.16", CrashPlusRemote))
            {
                TestTreeEntry tree = TestSuiteFactory.Build(new BuildTestTreeConfig { ModuleType = CrashPlusRemote, Address = "127.0.0.16" });
                var statisticsRunning = new ManualResetEvent(false);
                // The event fires when ReadStatistics changes state, so the wait below ends once
                // the run has reached it.
                Step<ReadStatistics>(tree).StateChanged += (sender, e) => statisticsRunning.Set();
                // Execute runs on its own thread so that this thread can call Abort while the run
                // is going on.
                var run = new Thread(() => tree.Execute(new TestContext(CrashPlusRemote)));
                run.Start();
                // Fails if ReadStatistics does not start within 60 s.
                Assert.True(statisticsRunning.WaitOne(60000));

                tree.Abort();
                // Join waits until Execute has returned after the abort.
                run.Join();

                Assert.True(tree.IsAborted);
                // The Hybrid suite runs after ReadStatistics, so after the abort none of its steps
                // leave Pending.
                Assert.All(Steps(Step<Tests.Hybrid.TestSuite>(tree)), step => Assert.Equal(TestTreeEntryStatus.Pending, step.TotalStatus));
            }
        }

        [Fact]
        public void NoModuleAtTheAddressSkipsTheRestWithTheTcpInterpretation()
        {
            // Nothing listens at this address, so the connect step fails.
            TestTreeEntry tree = Diagnose(CrashPlusRemote, "127.0.0.17");

            Assert.Equal(TestTreeEntryStatus.Fail, Step<TcpConnectTest>(tree).TotalStatus);
            Assert.Contains(Resources.Interpretation_TcpConnection_Error, tree.TotalInterpretation);
            // Every suite after ping and connect stays Pending once the connect fails.
            Assert.All(tree.Children.Skip(2), suite => Assert.Equal(TestTreeEntryStatus.Pending, suite.TotalStatus));
        }

        [Fact]
        public void ReplyWithWrongChecksumIsLoggedAndMarksTheStep()
        {
            // a module whose replies are damaged on the way: right echo, wrong checksum
            var listener = new TcpListener(IPAddress.Parse("127.0.0.18"), 10001);
            // The listener is started before the client connects, so the connect succeeds even
            // before AcceptSocket runs.
            listener.Start();
            new Thread(() =>
            {
                using (Socket module = listener.AcceptSocket())
                {
                    var buffer = new byte[256];
                    int read;
                    // Receive returns 0 when the client closes, which ends the loop and the
                    // thread.
                    while ((read = module.Receive(buffer)) > 0)
                    {
                        // Every chunk is echoed back unchanged, so the echo test succeeds.
                        module.Send(buffer, read, SocketFlags.None);
                        // Only chunks that start with the frame start byte also get a framed
                        // reply.
                        if (buffer[0] != ObdarioFrame.StartByte)
                            continue;
                        // The reply is built for the command read from the request, so the only
                        // fault in it is the flipped last byte.
                        byte[] reply = ObdarioFrame.Build(0x1234, (MEKCommand)buffer[4], 0);
                        // XOR with 0xFF flips every bit of the final byte, so it can never match,
                        // e.g. 0x5A becomes 0xA5.
                        reply[reply.Length - 1] ^= 0xFF;
                        module.Send(reply);
                    }
                }
            }) { IsBackground = true }.Start();
            try
            {
                var hybrid = new Tests.Hybrid.TestSuite(false);
                Run(hybrid, CrashPlusRemote, Connect("127.0.0.18"));

                Assert.Equal(TestTreeEntryStatus.Success, Step<Tests.Hybrid.EchoTest>(hybrid).TotalStatus);
                var init = Step<Tests.Hybrid.ConnectionInitTest>(hybrid);
                // The damaged reply makes the init step end in Exception and log the WrongCs2
                // text.
                Assert.Equal(TestTreeEntryStatus.Exception, init.TotalStatus);
                Assert.Contains(Resources.WrongCs2, init.LogLines);
            }
            finally
            {
                // The thread is a background thread, so it does not keep the test process alive;
                // Stop in finally frees the address even when an assertion throws.
                listener.Stop();
            }
        }

        [Fact]
        public void Cs3ErrorCodeOtherThanZeroFails()
        {
            // The module is told to report a nonzero CS3 error code.
            using (Start("127.0.0.19", CrashPlusRemote, options => options.Cs3ErrorCode = 0x21))
            {
                var cs3 = new Tests.CrashRemote.TestSuite(false, true, false);
                Run(cs3, CrashPlusRemote, Connect("127.0.0.19"));

                var status = Step<StatusTest>(cs3);
                // The status step's log is shown as the message if the step did not fail.
                Assert.True(TestTreeEntryStatus.Fail == status.TotalStatus, Log(status));
                Assert.Equal(Resources.Cs3_ErrorCodeUnequalZero, status.ResultText);
                // ReadInfoTest fails as well under the same nonzero error code.
                Assert.Equal(TestTreeEntryStatus.Fail, Step<ReadInfoTest>(cs3).TotalStatus);
            }
        }
    }
}
