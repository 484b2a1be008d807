/*
 * Reads config records 0 and 8 from a MatchPort BG as lines of hex text and decodes each into a
 * 128-byte array. Settings are then taken from fixed byte offsets: the device IP or DHCP, the MEKM
 * address stored in the context for later tests, the SSID and the encryption setup, each logged.
 * An active module with no MEKM address fails, and the same message goes into the interpretation.
 * Format errors in the returned text give an Exception result.
 */
using System;
using System.Collections.Generic;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.Hybrid;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.MatchPortBg.MonitorMode
{
    internal class ReadConfigTest : TestTreeEntry
    {
        /// <summary>
        /// Set only when Perform fails an active module for lacking a MEKM address; read by
        /// Interprete.
        /// </summary>
        private bool _isActiveWithoutMekmIp;

        public ReadConfigTest()
            : base(Properties.Resources.Test_Bg_ReadConfig, false)
        {
        }

        /// <summary>
        /// Read a config record from the MatchPort BG.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="recordId">ID of the config record (0 to 9)</param>
        /// <returns>Config record data</returns>
        private byte[] ReadConfigRecord(IoControllerConnection connection, int recordId)
        {
            // Only 0 to 9 is accepted, so the G command always carries a single digit.
            if (recordId < 0 || recordId > 9)
            {
                throw new ArgumentOutOfRangeException("recordId");
            }
            var command = "G" + recordId;
            LogLine(command);
            connection.WriteString(command + "\r");
            var recordStr = connection.WaitFor("\r\n0>");
            //Remove leading line break
            recordStr = recordStr.Substring(4, recordStr.Length - 4 - 2);
            // Every record is decoded into a fixed 128-byte buffer; bytes no data line covers stay
            // zero.
            var record = new byte[128];
            while (true)
            {
                // Each line is ':' followed by a 2-hex-digit length, a 4-digit offset, a 2-digit
                // type and then length hex byte pairs. For example, ":02000410ABCD" has length 2,
                // offset 4 and type 0x10, and writes 0xAB to byte 4 and 0xCD to byte 5.
                if (recordStr[0] != ':')
                {
                    throw new FormatException("Wrong data format: Expected start colon, got: " + recordStr);
                }
                var length = Convert.ToInt32(recordStr.Substring(1, 2), 16);
                var offset = Convert.ToUInt32(recordStr.Substring(3, 4), 16);
                var type = Convert.ToInt32(recordStr.Substring(7, 2), 16);
                // A zero-length line ends the record. It is checked before the type, so the
                // closing line may carry any type.
                if (length == 0)
                {
                    break;
                }
                if (type != 0x10)
                {
                    throw new FormatException("Wrong data format: Expected data type 0x10, got: " + recordStr);
                }
                // Rejects data that would run past 128 bytes; for example, offset 0x7F with length
                // 2 reaches 129. Perform catches only FormatException, so this exception leaves
                // the test.
                if (offset + length > record.Length)
                {
                    throw new ArgumentOutOfRangeException();
                }
                for (var i = 0; i < length; i++)
                {
                    record[offset + i] = (byte) Convert.ToInt32(recordStr.Substring(9 + 2 * i, 2), 16);
                }
                // Advances to the start of the next line.
                recordStr = recordStr.Substring(recordStr.IndexOf("\r\n", StringComparison.Ordinal) + 2);
            }
            return record;
        }

        public override TestResult Perform(IoControllerConnection connection)
        {
            //Read only config records 0 and 8, which contain the interesting information
            var data = new byte[10][];
            try
            {
                // Only slots 0 and 8 are filled; the others stay null, and the parsers index only
                // these two.
                data[0] = ReadConfigRecord(connection, 0);
                data[8] = ReadConfigRecord(connection, 8);
            }
            catch (FormatException e)
            {
                // FormatException from the header checks or the hex conversions is logged and
                // reported as Exception instead of propagating.
                LogLine(e.Message);
                return new TestResult(TestTreeEntryStatus.Exception, Properties.Resources.InvalidResponse);
            }

            ParseSsid(data);
            ParseEncryption(data);
            ParseIpAddress(data);
            // Must run before the check below, because it is the only step here that sets
            // Context.MekmIp.
            ParseMekmIp(data);
            // ParseMekmIp never clears Context.MekmIp, so a value set before this test survives
            // when the record holds 0.0.0.0.
            if (Context.MekmIp == null && Context.SelectedModule.InteractionType == InteractionType.Active)
            {
                //According to specs EKMs must have a static IP address
                _isActiveWithoutMekmIp = true;
                return new TestResult(TestTreeEntryStatus.Fail, Properties.Resources.Wifi_ActiveWithoutMekmIp);
            }
            return new TestResult(TestTreeEntryStatus.Success, Properties.Resources.OK);
        }

        protected override void Interprete(List<string> interpretations)
        {
            if (_isActiveWithoutMekmIp)
            {
                // Only this message is added; base.Interprete is not called from this override.
                interpretations.Add(Properties.Resources.Wifi_ActiveWithoutMekmIp);
            }
        }

        /// <summary>
        /// Extract the IP address of the associated MEK
        /// </summary>
        private void ParseMekmIp(byte[][] configData)
        {
            var mekmIp = string.Format("{0}.{1}.{2}.{3}",
                configData[0][72], configData[0][73], configData[0][74], configData[0][75]);
            // All zeros means no address: it is logged as not configured and the context is left
            // unchanged.
            if (mekmIp == "0.0.0.0")
            {
                mekmIp = Properties.Resources.NotConfigured;
            }
            else
            {
                Context.MekmIp = mekmIp;
            }
            LogLine(Properties.Resources.Wifi_MekmIp, mekmIp);
        }

        /// <summary>
        /// Extract the SSID from the given configuration data.
        /// </summary>
        /// <param name="configData">Configuration data</param>
        private void ParseSsid(byte[][] configData)
        {
            // Bytes 3 through 34 of record 8 (32 bytes) are each taken as one character. Zero
            // bytes are skipped wherever they occur rather than ending the name, so 'A', 0, 'B'
            // gives "AB".
            var ssid = string.Empty;
            for (var i = 3; i <= 34; i++)
            {
                if (configData[8][i] > 0)
                {
                    ssid += ((char)(configData[8][i])).ToString();
                }
            }
            LogLine(Properties.Resources.Wifi_SSID, ssid );
        }

        /// <summary>
        /// Extract the IP address information from the given configuration data
        /// </summary>
        /// <param name="configData">Configuration data</param>
        private void ParseIpAddress(byte[][] configData)
        {
            // Bytes 0 to 3 of record 0; all zeros is logged as DHCP.
            var ip = string.Format("{0}.{1}.{2}.{3}",
                configData[0][0], configData[0][1], configData[0][2], configData[0][3]);
            if (ip == "0.0.0.0")
            {
                ip = Properties.Resources.Wifi_DHCP;
            }
            LogLine(Properties.Resources.Wifi_IP, ip );
        }

        /// <summary>
        /// All flags come from record 8: byte 2 holds the protocol in bits 0-1, key management in
        /// bits 2-3 and the group cipher in bits 5-7, and byte 69 holds the pairwise ciphers. For
        /// example, 0x65 gives protocol 1 (WEP), key management 1 (Shared/PSK) and group 3 (TKIP).
        /// </summary>
        private void ParseEncryption(byte[][] configData)
        {
            string protocol;
            var protocolFlags = configData[8][2] & 3;
            switch (protocolFlags)
            {
                case 0:
                    protocol = Properties.Resources.Wifi_None;
                    break;
                case 1:
                    protocol = "WEP";
                    break;
                case 2:
                    protocol = "WPA";
                    break;
                case 3:
                    protocol = "WPA2";
                    break;
                default:
                    protocol = Properties.Resources.Error;
                    break;
            }

            string keyMgmt;
            // Shifted by 2 and masked, so values 2 and 3 are logged as unknown.
            var keyMgmtFlags = (configData[8][2] >> 2) & 3;
            switch (keyMgmtFlags)
            {
                case 0:
                    keyMgmt = Properties.Resources.Wifi_None;
                    break;
                case 1:
                    keyMgmt = "Shared/PSK";
                    break;
                default:
                    keyMgmt = Properties.Resources.Unknown;
                    break;
            }

            string group;
            // Not masked, so bits 5 to 7 give 0 to 7 and values 5 to 7 are unknown; bit 4 is never
            // looked at.
            var groupFlags = configData[8][2] >> 5;
            switch (groupFlags)
            {
                case 0:
                    group = Properties.Resources.Wifi_None;
                    break;
                case 1:
                    group = "WEP64";
                    break;
                case 2:
                    group = "WEP128";
                    break;
                case 3:
                    group = "TKIP";
                    break;
                case 4:
                    group = "CCMP";
                    break;
                default:
                    group = Properties.Resources.Unknown;
                    break;
            }

            string pairwise;
            // Bit 0 is WEP, bit 2 TKIP and bit 3 CCMP, and other bits are ignored. For example,
            // 0x0C gives "TKIP CCMP", while a nonzero value with only other bits set leaves an
            // empty string.
            var pairwiseFlags = configData[8][69];
            if (pairwiseFlags == 0)
            {
                pairwise = Properties.Resources.Wifi_None;
            }
            else
            {
                pairwise = string.Empty;
                if ((pairwiseFlags & 1) > 0)
                    pairwise += "WEP 64/128 ";
                if ((pairwiseFlags & 4) > 0)
                    pairwise += "TKIP ";
                if ((pairwiseFlags & 8) > 0)
                    pairwise += "CCMP ";
                // Removes the space left after the last cipher name.
                pairwise = pairwise.TrimEnd();
            }
            LogLine(Properties.Resources.Wifi_Configuration, protocol, group, keyMgmt, pairwise);
        }
    }
}
