/*
 * Builds the V6 test sequence on the auxiliary serial line. Setup comes first, then checks that
 * depend on the wireless type, then a fixed teardown. The order matters, because later tests read
 * what earlier ones put into the shared context.
 */
using System.Collections.Generic;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.DiagnosticTool.Tests.IoBoard;
using OBRELIA.Obdario.DiagnosticTool.Tests.Serial;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.V6
{
    internal class WiredTestSuite : TestTreeEntry
    {
        public WiredTestSuite(WirelessType wirelessType, bool withTraceroute, bool activeModule)
            : base(Resources.Test_V6)
        {
            // Setup order: select the aux controller, switch to 115200, log in, then read the
            // version and config. ReadConfigTest must come before the ping, because the ping needs
            // the MekmIp it sets.
            AddChild(new SelectControllerAction(SelectableController.ElectricKeySerialAux));
            AddChild(new ChangeBaudrateAction(115200));
            AddChild(new LoginAction());
            AddChild(new VersionTest());
            AddChild(new ReadConfigTest(wirelessType));

            // The WiFi scan always runs for WiFi. The ping needs activeModule. Traceroute needs
            // both activeModule and withTraceroute.
            if (wirelessType == WirelessType.V6WiFi)
            {
                AddChild(new WiFiScanAction());
                if (activeModule)
                {
                    AddChild(new PingMekmTest());
                    if (withTraceroute)
                    {
                        AddChild(new TracerouteMekmSerialTest());
                    }
                }
            }
            else if (wirelessType == WirelessType.V6Bluetooth)
            {
                AddChild(new BluetoothScanAction());
            }

            // Teardown mirrors setup in reverse: log out, restore the detected baud rate, then
            // unselect the controller.
            AddChild(new LogoutAction());
            AddChild(new RestoreSystemBaudrate());
            AddChild(new UnselectControllerAction());
        }

        protected override void Interprete(List<string> interpretations)
        {
            // Only an Ok total status suppresses the interpretation. Any other total, including
            // Success, falls through to the base behavior.
            if (TotalStatus == TestTreeEntryStatus.Ok)
            { // if everything went fine we don't need to print an interpretation

            }
            else
            {
                base.Interprete(interpretations);
            }
        }
    }
}
