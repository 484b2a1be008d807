using System.Linq;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.DiagnosticTool.Tests;
using OBRELIA.Obdario.DiagnosticTool.Tests.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Tests.IoBoard;
using OBRELIA.Obdario.DiagnosticTool.Tests.IoBoard.Bootsequence;
using OBRELIA.Obdario.DiagnosticTool.Tests.Serial;
using OBRELIA.Obdario.DiagnosticTool.Tests.V6;
using Xunit;
using static OBRELIA.Obdario.DiagnosticTool.UnitTests.StandIn;

namespace OBRELIA.Obdario.DiagnosticTool.UnitTests
{
    /// <summary>
    /// The suites the program runs over the serial cable, built as TestSuiteFactory builds them for a cable
    /// configuration, over a connection to the stand-in's "cable" (Mono opens no virtual serial port).
    /// </summary>
    public class CableSuiteTests
    {
        /// <summary>
        /// Passes only when every entry that Steps yields for the suite has TotalStatus Success.
        /// Assert.All checks all of them and reports each failing one. The message carries the
        /// step's caption, status, result text and log, so a failing step can be read straight from
        /// the test output.
        /// </summary>
        private static void AssertAllSucceed(TestTreeEntry suite)
        {
            Assert.All(Steps(suite), step => Assert.True(step.TotalStatus == TestTreeEntryStatus.Success,
                step.Caption + ": " + step.TotalStatus + " " + step.ResultText + "\n" + Log(step)));
        }

        [Fact]
        public void IoBoardRestartReadsTheBootVersionsAndSyncsTheCs3Clock()
        {
            SelectedModuleType type = Type(ModuleType.CrashPlusRemote, InteractionType.Active, WirelessType.V6WiFi);
            // The three customer versions set here are the exact strings the asserts below expect
            // in context.VersionSpecs. Settings.Default is shared by all tests, so each test sets
            // the values it checks before it runs.
            Settings.Default.CustomerIoControllerVersion = "DIO_V1.0.5.A";
            Settings.Default.CustomerCrashRemoteVersion = "V2.1.0";
            Settings.Default.CustomerIpWlanVersion = "IP-WLAN V:E107IPxx CrashPlusRemote";
            using (Start("127.0.0.21", type))
            {
                var ioBoard = new Tests.IoBoard.TestSuite(false, true);
                // Run hands back the TestContext the suite filled in, and the versions read from
                // the module are checked there.
                TestContext context = Run(ioBoard, type, Connect("127.0.0.21"));

                AssertAllSucceed(ioBoard);
                Assert.Equal("DIO_V1.0.5.A", context.VersionSpecs.IoController);
                Assert.Equal("V2.1.0", context.VersionSpecs.CrashRemote);
                Assert.Equal("IP-WLAN V:E107IPxx CrashPlusRemote", context.VersionSpecs.IpWlan);
                // Beyond the Success status checked above, the clock step's log must show that the
                // Crash Remote time was set.
                Assert.Contains("Set Crash Remote time", Log(Step<SetCs3ClockTest>(ioBoard)));
            }
        }

        [Fact]
        public void CrashRemoteSuiteWithTriggerCrashFindsAndClearsTheCrash()
        {
            SelectedModuleType type = Type(ModuleType.CrashPlusRemote, InteractionType.NotApplicable, WirelessType.None);
            Settings.Default.CustomerCrashRemoteVersion = "V2.1.0";
            using (Start("127.0.0.22", type))
            {
                var cs3 = new Tests.CrashRemote.TestSuite(true, false, false);
                // The connection is kept in a local so that, once the suite has run, the same link
                // can ask the module whether a crash is still flagged.
                IoControllerConnection connection = Connect("127.0.0.22");
                Run(cs3, type, connection);

                AssertAllSucceed(cs3);
                // The trigger step must have logged a crash of transponder 2, and the module must
                // report no crash afterwards, so the suite both found the crash and cleared it.
                Assert.Contains(": transponder 2", Log(Step<TriggerCrashTest>(cs3)));
                Assert.False(connection.GetModuleStatus().IsCrash);
            }
        }

        [Fact]
        public void MatchPortBgSuiteReadsTheConfigurationAndPingsTheMekm()
        {
            SelectedModuleType type = Type(ModuleType.CrashPlusRemote, InteractionType.Active, WirelessType.MatchPortBg);
            Settings.Default.CustomerMatchPortBgFirmware = "V6.6.0.2 (2008)";
            // The endpoint's MatchPortVersion is the same string as the expected customer
            // firmware, and that string must be what lands in context.VersionSpecs.MatchPortBg.
            using (Start("127.0.0.23", type, options => options.MatchPortVersion = "V6.6.0.2 (2008)"))
            {
                var matchPort = new Tests.MatchPortBg.TestSuite(true, true);
                TestContext context = Run(matchPort, type, Connect("127.0.0.23"));

                AssertAllSucceed(matchPort);
                Assert.Equal("V6.6.0.2 (2008)", context.VersionSpecs.MatchPortBg);
                // The configuration step's log is checked for the SSID, the full security line and
                // DHCP addressing, in the wording the suite writes them.
                string config = Log(Step<Tests.MatchPortBg.MonitorMode.ReadConfigTest>(matchPort));
                Assert.Contains("SSID: MEKM-NET", config);
                Assert.Contains("Security: WPA2, group cipher: CCMP, key management: Shared/PSK, pairwise cipher: CCMP", config);
                Assert.Contains("IP address: DHCP", config);
                // MekmIp is filled in by the run, and the suite must have found 127.0.0.1.
                Assert.Equal("127.0.0.1", context.MekmIp);
            }
        }
    
        [Fact]
        public void MatchPortBgProSuiteWithTheConfigurationPassword()
        {
            SelectedModuleType type = Type(ModuleType.CrashPlusRemote, InteractionType.Active, WirelessType.MatchPortBgPro);
            Settings.Default.CustomerMatchPortBgProFirmware = "7.0.0.3";
            // The endpoint asks for the configuration password "s3cret", and the suite gets the
            // same one as its third argument.
            using (Start("127.0.0.24", type, options => options.ConfigPassword = "s3cret"))
            {
                var matchPortPro = new Tests.MatchPortBgPro.TestSuite(true, true, "s3cret");
                TestContext context = Run(matchPortPro, type, Connect("127.0.0.24"));

                AssertAllSucceed(matchPortPro);
                Assert.Equal("7.0.0.3", context.VersionSpecs.MatchPortBgPro);
                Assert.Equal("127.0.0.1", context.MekmIp);
                Assert.Contains("Reply from 127.0.0.1", Log(Step<Tests.MatchPortBgPro.PingFromMatchPortProTest>(matchPortPro)));
            }
        }

        [Fact]
        public void MatchPortBgProPasswordErrors()
        {
            SelectedModuleType type = Type(ModuleType.CrashPlusRemote, InteractionType.Active, WirelessType.MatchPortBgPro);
            using (Start("127.0.0.25", type, options => options.ConfigPassword = "s3cret"))
            {
                // With a wrong password, entering monitor mode must end in Exception with the
                // PasswordWrong text. VersionTest, which comes after it, must stay Pending, so it
                // never runs.
                var wrongPassword = new Tests.MatchPortBgPro.TestSuite(true, true, "guess");
                Run(wrongPassword, type, Connect("127.0.0.25"));

                var enter = Step<Tests.MatchPortBgPro.EnterMonitorMode>(wrongPassword);
                Assert.Equal(TestTreeEntryStatus.Exception, enter.TotalStatus);
                Assert.Equal(Resources.PasswordWrong, enter.ResultText);
                Assert.Equal(TestTreeEntryStatus.Pending, Step<Tests.MatchPortBgPro.VersionTest>(wrongPassword).TotalStatus);
            }
            // No options are given here, so this endpoint asks for no password while the suite
            // still brings one. That must give a Warning with the PasswordNotAsked text rather
            // than a failure.
            using (Start("127.0.0.26", type))
            {
                var notAsked = new Tests.MatchPortBgPro.TestSuite(true, true, "s3cret");
                Run(notAsked, type, Connect("127.0.0.26"));

                var enter = Step<Tests.MatchPortBgPro.EnterMonitorMode>(notAsked);
                Assert.Equal(TestTreeEntryStatus.Warning, enter.TotalStatus);
                Assert.Equal(Resources.PasswordNotAsked, enter.ResultText);
            }
        }

        [Fact]
        public void V6WiredSuites()
        {
            // V6Login and V6Password are set in Settings.Default, and the endpoint's Password
            // below gets the same value as V6Password.
            Settings.Default.CustomerV6Firmware = "v6 (version 1.0.2.6)";
            Settings.Default.V6Login = "root";
            Settings.Default.V6Password = "v6pass";
            SelectedModuleType wifi = Type(ModuleType.CrashPlusRemote, InteractionType.Active, WirelessType.V6WiFi);
            using (Start("127.0.0.27", wifi, options => options.Password = "v6pass"))
            {
                var v6 = new WiredTestSuite(WirelessType.V6WiFi, true, true);
                TestContext context = Run(v6, wifi, Connect("127.0.0.27"));

                // the two baud rate actions need a serial port, which the stand-in's cable is not
                Assert.Equal(TestTreeEntryStatus.Exception, Step<ChangeBaudrateAction>(v6).TotalStatus);
                Assert.Equal(TestTreeEntryStatus.Exception, Step<RestoreSystemBaudrate>(v6).TotalStatus);
                // Apart from the two baud rate steps, each direct child must succeed. Unlike
                // AssertAllSucceed, this filters Children directly instead of using Steps.
                Assert.All(v6.Children.Where(step => !(step is ChangeBaudrateAction) && !(step is RestoreSystemBaudrate)),
                    step => Assert.True(step.TotalStatus == TestTreeEntryStatus.Success, step.Caption + ": " + step.ResultText + "\n" + Log(step)));
                Assert.Equal("v6 (version 1.0.2.6)", context.VersionSpecs.V6);
                Assert.Equal("127.0.0.1", context.MekmIp);
                Assert.Contains("MEKM-NET", Log(Step<WiFiScanAction>(v6)));
                Assert.Contains("bytes from 127.0.0.1", Log(Step<PingMekmTest>(v6)));
                Assert.Contains("traceroute to 127.0.0.1", Log(Step<TracerouteMekmSerialTest>(v6)));
            }

            // A second endpoint uses V6 Bluetooth, and the suite gets false as its second flag.
            // Only the configuration read and the Bluetooth scan are checked here, and the scan
            // must list the given device address.
            SelectedModuleType bluetooth = Type(ModuleType.CrashPlusRemote, InteractionType.Active, WirelessType.V6Bluetooth);
            using (Start("127.0.0.28", bluetooth, options => options.Password = "v6pass"))
            {
                var v6 = new WiredTestSuite(WirelessType.V6Bluetooth, false, true);
                Run(v6, bluetooth, Connect("127.0.0.28"));

                Assert.Equal(TestTreeEntryStatus.Success, Step<Tests.V6.ReadConfigTest>(v6).TotalStatus);
                Assert.Contains("00:1A:7D:DA:71:13", Log(Step<BluetoothScanAction>(v6)));
            }
        }

        [Fact]
        public void AccBootVersionsViaCable()
        {
            // The ACC suites run on ModuleType.CrashPlus against an endpoint started with Cable
            // set. There is one block per wireless kind, and each checks its own expected version.
            Settings.Default.CustomerAccWlanVersion = "ACC-WLAN V1.05";
            Settings.Default.CustomerAccBluetoothVersion = "ACC1000 BT V1.10";
            SelectedModuleType wifi = Type(ModuleType.CrashPlus, InteractionType.Active, WirelessType.MatchPortBg);
            using (Start("127.0.0.29", wifi, options => options.Cable = true))
            {
                var accWlan = new Tests.AccWlan.TestSuite(true);
                TestContext context = Run(accWlan, wifi, Connect("127.0.0.29"));

                AssertAllSucceed(accWlan);
                Assert.Equal("ACC-WLAN V1.05", context.VersionSpecs.AccWlan);
            }
            SelectedModuleType bluetooth = Type(ModuleType.CrashPlus, InteractionType.Active, WirelessType.Bluetooth);
            using (Start("127.0.0.30", bluetooth, options => options.Cable = true))
            {
                var accBluetooth = new Tests.AccBluetooth.TestSuite(true);
                TestContext context = Run(accBluetooth, bluetooth, Connect("127.0.0.30"));

                AssertAllSucceed(accBluetooth);
                Assert.Equal("ACC1000 BT V1.10", context.VersionSpecs.AccBluetooth);
            }
        }

        [Fact]
        public void HybridSuiteSelectedThroughTheIoBoard()
        {
            SelectedModuleType type = Type(ModuleType.CrashPlusRemote, InteractionType.Active, WirelessType.V6WiFi);
            Settings.Default.CustomerHybridTypeVersion = "MEK-CPR 3.12";
            using (Start("127.0.0.31", type))
            {
                var hybrid = new Tests.Hybrid.TestSuite(true);
                Run(hybrid, type, Connect("127.0.0.31"));

                // Besides all steps succeeding, the first child must be a SelectControllerAction
                // and the last an UnselectControllerAction, so every other step sits between the
                // two.
                AssertAllSucceed(hybrid);
                Assert.IsType<SelectControllerAction>(hybrid.Children.First());
                Assert.IsType<UnselectControllerAction>(hybrid.Children.Last());
            }
        }

        [Fact]
        public void CableConfigurationWithAMissingPortStopsAfterOpeningIt()
        {
            SelectedModuleType type = Type(ModuleType.CrashPlusRemote, InteractionType.Active, WirelessType.V6WiFi);
            // No endpoint is started here. The tree is built from a cable configuration whose
            // Address is a serial device path the test expects not to exist. Execute gets a fresh
            // TestContext and no connection, so the tree has to open the port itself.
            TestTreeEntry tree = TestSuiteFactory.Build(new BuildTestTreeConfig { ModuleType = type, Address = "/dev/ttyMekMissing", TestingViaCable = true });
            tree.Execute(new TestContext(type));

            // The open-port step must fail, and its error text must reach the tree's
            // TotalInterpretation. Skip(1) assumes that step is the first child, and every later
            // child must stay Pending, so nothing runs after the failed open.
            Assert.Equal(TestTreeEntryStatus.Fail, Step<OpenPortAction>(tree).TotalStatus);
            Assert.Contains(Resources.ComPortOpenError, tree.TotalInterpretation);
            Assert.All(tree.Children.Skip(1), step => Assert.Equal(TestTreeEntryStatus.Pending, step.TotalStatus));
        }
    }
}
