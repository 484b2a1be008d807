/*
 * Reads the module config file over the shell and checks it for the section expected by the
 * wireless type. For WiFi it also takes the server address into Context.MekmIp, which the later
 * ping and traceroute tests need.
 */
using System;
using System.Collections.Generic;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.DiagnosticTool.Util;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.V6
{
    internal class ReadConfigTest : TestTreeEntry
    {
        /// <summary>
        /// Decides which config section is checked. Types other than V6WiFi and V6Bluetooth throw
        /// NotSupportedException.
        /// </summary>
        private readonly WirelessType _wirelessType;

        public ReadConfigTest(WirelessType wirelessType)
            : base(Resources.Test_Bg_ReadConfig)
        {
            _wirelessType = wirelessType;
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            var response = connection.V6ShellCommand("cat /etc/v6.conf", 2000);
            LogLine(response);

            int start, end;
            // Both Moduldaten tags must appear, or the result is InvalidResponse. A wrong section
            // is reported as WrongConfig instead.
            if (!response.Contains("<Moduldaten>") || !response.Contains("</Moduldaten>"))
            {
                return new TestResult(TestTreeEntryStatus.Fail, Resources.InvalidResponse);
            }

            switch (_wirelessType)
            {
                // Uses the first "<server>" and the first "</server>".
                case WirelessType.V6WiFi:
                    // look for server tag
                    start = response.IndexOf("<server>", StringComparison.Ordinal);
                    end = response.IndexOf("</server>", StringComparison.Ordinal);
                    if (start < 0 || end < 0)
                    {
                        return new TestResult(TestTreeEntryStatus.Fail, Resources.WrongConfig);
                    }

                    // read IP between server tags (excluding the tags themselves)
                    start += "<server>".Length;
                    var serverIp = response.Substring(start, end-start);
                    // An empty or whitespace-only value keeps any earlier MekmIp, and the test
                    // still returns Success.
                    if (!string.IsNullOrWhiteSpace(serverIp))
                    {
                        Context.MekmIp = serverIp;
                    }
                    break;
                // For Bluetooth only the presence of both tags is checked, and nothing is
                // extracted.
                case WirelessType.V6Bluetooth:
                    // look for bluetooth tag
                    start = response.IndexOf("<Bluetooth>", StringComparison.Ordinal);
                    end = response.IndexOf("</Bluetooth>", StringComparison.Ordinal);
                    if (start < 0 || end < 0)
                    {
                        return new TestResult(TestTreeEntryStatus.Fail, Resources.WrongConfig);
                    }
                    break;
                default:
                    throw new System.NotSupportedException();
            }


            return new TestResult(TestTreeEntryStatus.Success, Resources.OK);
        }

        /// <summary>
        /// Empty on purpose, so the base interpretation text is never added for this test.
        /// </summary>
        protected override void Interprete(List<string> interpretations)
        {
            // don't print interpretation nothing bad happened
        }
    }
}
