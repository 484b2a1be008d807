/*
 * Enters the device's xml mode and dumps the "tunnel connect" group, instance 2, then returns to
 * the enable prompt. The XML document is cut out of the captured text, and the address of host
 * item instance 1 is read from it. A non-blank address becomes Context.MekmIp for the ping test,
 * and an active module without one fails.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using OBRELIA.Obdario.CrashRemote;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.MatchPortBgPro
{
    internal class ReadConfigTest : TestTreeEntry
    {
        public ReadConfigTest() : base(Properties.Resources.Test_Bg_ReadConfig, false)
        {
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            connection.WriteString("xml\r");
            connection.WaitFor("(xml)##");
            connection.WriteString("xcr dump \"tunnel connect:2\"\r");
            // The dump gets a 60-second wait.
            var result = connection.WaitFor("(xml)##", 60000);
            // XML mode is left before parsing, so the connection is back at the enable prompt even
            // when the result turns out invalid.
            connection.WriteString("exit\r");
            connection.WaitFor("(enable)##");
            int startIdx = result.IndexOf("<?xml ", StringComparison.Ordinal);
            int endIdx = result.IndexOf("</configrecord>", StringComparison.Ordinal);
            // Either marker missing means no complete document was captured; the raw text is
            // logged for diagnosis.
            if (startIdx < 0 || endIdx < 0)
            {
                LogLine(result);
                return new TestResult(TestTreeEntryStatus.Fail, Properties.Resources.InvalidResponse);
            }
            // The length includes the 15-character closing tag; for example, start 10 and end 100
            // give 105 characters.
            result = result.Substring(startIdx, endIdx + "</configrecord>".Length - startIdx);
            string address;
            try
            {
                // Each Single throws InvalidOperationException on zero or several matches, which
                // the handler below turns into a failure.
                address = XDocument.Parse(result)
                    .Root.Elements("configgroup")
                    .Single(cg => (string) cg.Attribute("name") == "tunnel connect" &&
                                  (int) cg.Attribute("instance") == 2)
                    .Elements("configitem")
                    .Single(ci => (string) ci.Attribute("name") == "host" && (int) ci.Attribute("instance") == 1)
                    .Elements("value")
                    .Single(val => (string) val.Attribute("name") == "address")
                    .Value;
            }
            catch (InvalidOperationException)
            {
                //should never happen with these clear specs
                LogLine(result);
                return new TestResult(TestTreeEntryStatus.Fail, Properties.Resources.InvalidResponse);
            }
            // A blank address leaves any earlier Context.MekmIp in place.
            if (!string.IsNullOrWhiteSpace(address))
            {
                LogLine("MEKM IP: " + address);
                Context.MekmIp = address;
            }

            if (Context.MekmIp == null && Context.SelectedModule.InteractionType == InteractionType.Active)
            {
                //According to specs EKMs must have a static IP address
                return new TestResult(TestTreeEntryStatus.Fail,
                    Properties.Resources.Wifi_ActiveWithoutMekmIp);
            }
            return new TestResult(TestTreeEntryStatus.Success, Properties.Resources.OK);
        }
    }
}
