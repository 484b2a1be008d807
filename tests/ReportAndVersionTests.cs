/*
 * Covers the two jobs that run with no module answering. The report test builds a connectivity
 * tree for an address where nothing is started, runs it, and writes the HTML report with
 * ReportHelper.Generate. It then checks each step's span class, caption and status, and one
 * formatted log text. The version test round-trips one CustomerVersionSpecs through a file and the
 * application settings. It then requires every property of the loaded reference to equal the
 * original.
 */
using System.IO;
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.DiagnosticTool.Tests;
using OBRELIA.Obdario.DiagnosticTool.Util;
using Xunit;
using static OBRELIA.Obdario.DiagnosticTool.UnitTests.StandIn;

namespace OBRELIA.Obdario.DiagnosticTool.UnitTests
{
    /// <summary>The jobs that need no module: the HTML report and the version definitions.</summary>
    public class ReportAndVersionTests
    {
        [Fact]
        public void ReportHoldsEachStepWithItsStatus()
        {
            SelectedModuleType type = Type(ModuleType.CrashPlus, InteractionType.Active, WirelessType.MatchPortBgPro);
            // No module is started at this address, so the tree's steps get different results: the
            // ping is asserted to succeed, the connect fails, and the steps after it stay Pending.
            TestTreeEntry tree = TestSuiteFactory.Build(new BuildTestTreeConfig { ModuleType = type, Address = "127.0.0.41", ConnectivityTest = true });
            tree.Execute(new TestContext(type));
            // GetTempFileName creates an empty file, which Generate then fills with the report.
            string report = Path.GetTempFileName();

            ReportHelper.Generate(report, tree);

            string html = File.ReadAllText(report);
            // The root's caption is built from the selected type, and its status is Fail because
            // the connect step below it failed.
            Assert.Contains("<span class=\"fail\">Crash Plus active WiFi b/g Pro [Fail]</span>", html);
            Assert.Contains("<span class=\"success\">" + Resources.Wifi_Ping + " [Success]</span>", html);
            Assert.Contains("<span class=\"fail\">" + Resources.Wifi_Connect + " [Fail]</span>", html);
            // A step that never ran gets an empty class attribute and the Pending label.
            Assert.Contains("<span class=\"\">" + Resources.Test_Echo + " [Pending]</span>", html);
            // The report includes the connect step's log text, formatted with 3, as well as the
            // step captions.
            Assert.Contains(string.Format(Resources.Test_Wifi_Connect, 3), html);
            File.Delete(report);
        }

        [Fact]
        public void VersionDefinitionsAreSavedLoadedAndBecomeTheReference()
        {
            var definition = new CustomerVersionSpecs
                {
                    HybridTypeVersion = "MEK-CP 2.40", CrashRemote = "V2.1.0", AccWlan = "ACC-WLAN V1.05", AccWlanAcc = "A1",
                    AccBluetooth = "ACC1000 BT V1.10", IoController = "DIO_V1.0.5.A", IpWlan = "IP-WLAN V:E107IPxx", IpWlanAcc = "E107IPxx",
                    MatchPortBg = "V6.6.0.2", MatchPortBgPro = "7.0.0.3", V6 = "v6 (version 1.0.2.6)"
                };
            string file = Path.GetTempFileName();

            definition.WriteToFile(file);
            // The settings are filled from what the file holds, so the assertions below check both
            // WriteToFile and ReadFromFile.
            CustomerVersionSpecs.ReadFromFile(file).SaveToAppSettings();
            // saved again to the file just loaded
            CustomerVersionSpecs.LoadFromAppSettings().WriteToFile(file);

            Assert.Equal("MEK-CP 2.40", Settings.Default.CustomerHybridTypeVersion);
            Assert.Equal("v6 (version 1.0.2.6)", Settings.Default.CustomerV6Firmware);
            CustomerVersionSpecs reference = CustomerVersionSpecs.LoadFromAppSettings();
            // Reflection compares every public property, so a property added to
            // CustomerVersionSpecs is checked here without changing the test.
            foreach (var part in typeof(CustomerVersionSpecs).GetProperties())
                Assert.Equal(part.GetValue(definition, null), part.GetValue(reference, null));
            File.Delete(file);
        }
    }
}
