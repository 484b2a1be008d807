/*
 * Turns the test window's choices into a tree of test steps. Build makes a root named after the
 * module type. If the address holds a comma, it adds one subtree for each host, named by the
 * host's caption or by the host itself; otherwise it fills the root directly. AddSingleTest
 * appends the steps in run order: connect, the module suites unless only connectivity is tested,
 * the hybrid suite, and then the cable-only suites and restart.
 */
using OBRELIA.Obdario.DiagnosticTool.Tests.Serial;
using OBRELIA.Obdario.DiagnosticTool.Tests.V6;
using OBRELIA.Obdario.DiagnosticTool.Tests.WiFi;

namespace OBRELIA.Obdario.DiagnosticTool.Tests
{
    static class TestSuiteFactory
    {
        public static TestTreeEntry Build(BuildTestTreeConfig config)
        {
            TestTreeEntry testTree = new RootTestEntry(config.ModuleType.ToString());
            // A single comma is enough to switch to one subtree per host. For example, "host,"
            // splits into "host" and an empty entry, the empty entry is skipped, and the tree has
            // one subtree.
            if (config.Address.Contains(","))
            {
                testTree.ChildrenAreIndependent = true;
                foreach (string addrPair in config.Address.Split(','))
                {
                    string subtreeAddr = addrPair.Trim();
                    if (!string.IsNullOrEmpty(subtreeAddr))
                    {
                        string subtreeCaption = subtreeAddr;
                        // For example, "gw1 = Gate 1" splits at the first '=' into the host "gw1 "
                        // and the caption " Gate 1", both used as they are. If the caption is
                        // empty after trimming, as in "gw1=", the whole text, '=' included, stays
                        // as both host and caption.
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
                // Via cable, the address is a serial port name. The port is opened and the system
                // baud rate determined before any later step of this tree.
                testTree.AddChild(new OpenPortAction(address));
                testTree.AddChild(new DetermineSystemBaudrateAction(config.ModuleType));
            }
            else if (config.ModuleType.WirelessType == WirelessType.MatchPortBg || config.ModuleType.WirelessType == WirelessType.MatchPortBgPro
                || config.ModuleType.WirelessType == WirelessType.V6WiFi || config.ModuleType.WirelessType == WirelessType.Unknown)
            {
                // Over the network, only these four wireless types get a ping and a TCP connect.
                // For None, Bluetooth and V6Bluetooth, no connect step is added here.
                testTree.AddChild(new PingTest(address));
                testTree.AddChild(new TcpConnectTest(address));
            }

            // With ConnectivityTest set, none of the module suites below are added; only the
            // connect steps and the hybrid suite remain.
            if (!config.ConnectivityTest)
            {
                // For modules with an IO board, the board suite runs only via cable, the IP-WLAN
                // suite only over the network, and the Crash Remote suite both ways, told which
                // way is used. Without an IO board, the ACC WiFi suite takes precedence over the
                // Bluetooth one, which only active modules get.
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

            // The hybrid suite is added to every tree, connectivity tests included. It is told
            // whether an IO board is reached via cable.
            testTree.AddChild(new Hybrid.TestSuite(config.ModuleType.HasIoBoard && config.TestingViaCable));

            // The traceroute needs all of these: V6 WiFi, over the network, an active module, the
            // option set, and not just a connectivity test.
            if (config.ModuleType.WirelessType == WirelessType.V6WiFi && !config.ConnectivityTest && !config.TestingViaCable && config.IsWithTracerouteTest && config.ModuleType.IsActive)
                testTree.AddChild(new TracerouteMekmSshTest(address));
            if (!config.ConnectivityTest && config.TestingViaCable)
            {
                if (config.ModuleType.IsAnyMatchPort)
                {
                    // The MatchPort suites run between the switch to 9600 baud and
                    // RestoreSystemBaudrate, so any new MatchPort step belongs between these two.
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
                // For a Crash Remote via cable, the IO board restart is the last step, after all
                // other cable suites.
                if (config.ModuleType.ModuleType == ModuleType.CrashPlusRemote)
                    testTree.AddChild(new IoBoard.RestartAction());
            }
        }
    }
}
