// Replacement for the maker's library OBRELIA.Obdario.Hybrid: the Obdario commands of the hybrid board
// (and of the ACC), with their frame format. The module stand-in (stubs/ModuleStandIn) uses the same
// ObdarioFrame code.
//
// Obdario frame, in both directions:
//   byte 0       0xA5, start byte (never one of the echo test's bytes 01..04, never a text character)
//   byte 1       N, length of the whole frame in bytes (7..255)
//   bytes 2..3   module address, big-endian (a request carries the address known so far, 0 before ObdarioInit)
//   byte 4       command (MEKCommand)
//   byte 5       status: 0 = done; anything else in a reply = the module refused the command
//   bytes 6..N-2 data:
//                  AccGetTime, ReadClock reply: EKM time (MEKConverter), 6 bytes: year-2000, month, day,
//                    hour, minute, second
//                  GetVersion reply: capability flags (bit 0: log in flash, "large memory"), then ASCII
//                    type and version
//                  ReadMemoryPartition reply: upper transponder bound, lower log bound, upper log bound,
//                    oldest-and-next log position, each 2 bytes big-endian
//                  GetModuleStatus reply: status byte (bit 0 logged on, bit 1 crash, bit 2 seated)
//                  ReadLogEntry* request: position (2 bytes big-endian), flags; reply: transponder,
//                    3 bytes big-endian (0xFFFFFF = end marker)
//                  AccGetStatus reply: ASCII version
//                  EnterNonativeCommandMode (a text command for a controller behind the hybrid, the CS3)
//                  and ExitNonativeCommandMode (its text answer): controller (SelectableController),
//                  text length, ASCII text; a command's text is followed by CR LF
//   byte N-1     CS2: XOR of bytes 0..N-2
// The hybrid board echoes every byte it receives: a command is written, its echo read back and compared,
// then the reply frame is read.
using System;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using OBRELIA.Obdario.Hybrid.CommandSets;

namespace OBRELIA.Obdario.Hybrid.CommandSets
{
    public enum MEKCommand : byte
    {
        GetModuleAddress = 0x01,
        GetVersion = 0x02,
        ReadMemoryPartition = 0x03,
        GetModuleStatus = 0x04,
        ReadClock = 0x05,
        SetStatusAddress = 0x06,
        ClearCrash = 0x07,
        ReadLogEntryFromFlash = 0x08,
        ReadLogEntryFromEEProm = 0x09,
        AccGetStatus = 0x20,
        AccGetTime = 0x21,
        EnterNonativeCommandMode = 0x30,
        ExitNonativeCommandMode = 0x31,
        IoReset = 0x40,
        IoSelectController = 0x41,
        IoUnselectController = 0x42
    }
}

namespace OBRELIA.Obdario.Hybrid
{
    /// <summary>Builds and reads Obdario frames (format above).</summary>
    public static class ObdarioFrame
    {
        public const byte StartByte = 0xA5;
        public const int HeaderLength = 6;

        public static byte[] Build(uint address, MEKCommand command, byte status, params byte[] data)
        {
            var frame = new byte[HeaderLength + data.Length + 1];
            frame[0] = StartByte;
            frame[1] = (byte)frame.Length;
            frame[2] = (byte)(address >> 8);
            frame[3] = (byte)address;
            frame[4] = (byte)command;
            frame[5] = status;
            data.CopyTo(frame, HeaderLength);
            frame[frame.Length - 1] = Checksum(frame, frame.Length - 1);
            return frame;
        }

        public static byte Checksum(byte[] frame, int count)
        {
            byte checksum = 0;
            for (int i = 0; i < count; i++)
                checksum ^= frame[i];
            return checksum;
        }

        public static byte[] Data(byte[] frame)
        {
            return frame.Skip(HeaderLength).Take(frame.Length - HeaderLength - 1).ToArray();
        }

        public static byte[] NonNativeData(SelectableController controller, string text, bool isCommand)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(isCommand ? text + "\r\n" : text);
            return new[] { (byte)controller, (byte)text.Length }.Concat(bytes).ToArray();
        }

        public static string NonNativeText(byte[] frame)
        {
            return Encoding.ASCII.GetString(frame, HeaderLength + 2, frame[HeaderLength + 1]);
        }
    }

    public class ObdarioResponse
    {
        public ObdarioResponse(byte[] rawData)
        {
            RawData = rawData;
        }

        /// <summary>The whole frame.</summary>
        public byte[] RawData { get; private set; }

        public MEKCommand Command
        {
            get { return (MEKCommand)RawData[4]; }
        }

        public byte Status
        {
            get { return RawData[5]; }
        }

        public override string ToString()
        {
            return Command + ": " + OBRELIA.Util.Logging.LogHelper.BytesToHexString(RawData);
        }
    }

    public class HybridConnection : StreamConnection
    {
        public HybridConnection(SerialPort serialPort)
            : base(serialPort)
        {
            MaxCommandTries = 1;
        }

        public HybridConnection(Socket socket)
            : base(socket)
        {
            MaxCommandTries = 1;
        }

        /// <summary>How often a failed command is sent.</summary>
        public int MaxCommandTries { get; set; }

        public uint ModuleAddress { get; private set; }

        /// <summary>What the module can do, known after <see cref="ObdarioInit"/>.</summary>
        public ModuleCapabilities Capabilities { get; private set; }

        public void ObdarioInit()
        {
            ModuleAddress = GetModuleAddress();
            Capabilities = GetVersion().Capabilities;
        }

        public uint GetModuleAddress()
        {
            byte[] frame = SendCommand(MEKCommand.GetModuleAddress).RawData;
            return (uint)(frame[2] << 8 | frame[3]);
        }

        public GetVersionResponse GetVersion()
        {
            return new GetVersionResponse(ObdarioFrame.Data(SendCommand(MEKCommand.GetVersion).RawData));
        }

        public MemoryPartition ReadMemoryPartiton()
        {
            return new MemoryPartition(ObdarioFrame.Data(SendCommand(MEKCommand.ReadMemoryPartition).RawData));
        }

        public ModuleStatus GetModuleStatus()
        {
            return new ModuleStatus(ObdarioFrame.Data(SendCommand(MEKCommand.GetModuleStatus).RawData)[0]);
        }

        public DateTime? ReadClock()
        {
            byte[] frame = SendCommand(MEKCommand.ReadClock).RawData;
            if (frame.Length < ObdarioFrame.HeaderLength + 6 + 1)
                throw new FormatException("Clock reply too short: " + OBRELIA.Util.Logging.LogHelper.BytesToHexString(frame));
            return MEKConverter.ParseEKMTime(frame, ObdarioFrame.HeaderLength);
        }

        public void SetStatusAddress(DataOutputFormat format)
        {
            SendCommand(MEKCommand.SetStatusAddress, (byte)format);
        }

        public void ClearCrash()
        {
            SendCommand(MEKCommand.ClearCrash);
        }

        public LogEntry ReadLogEntryFromFlash(int position, bool firstRead, bool lastRead)
        {
            byte flags = (byte)((firstRead ? 1 : 0) | (lastRead ? 2 : 0));
            return new LogEntry(ObdarioFrame.Data(SendCommand(MEKCommand.ReadLogEntryFromFlash,
                (byte)(position >> 8), (byte)position, flags).RawData));
        }

        public LogEntry ReadLogEntryFromEEProm(int position)
        {
            return new LogEntry(ObdarioFrame.Data(SendCommand(MEKCommand.ReadLogEntryFromEEProm,
                (byte)(position >> 8), (byte)position, 0).RawData));
        }

        public AccGetStatusResponse AccGetStatus()
        {
            return new AccGetStatusResponse(Encoding.ASCII.GetString(ObdarioFrame.Data(SendCommand(MEKCommand.AccGetStatus).RawData)));
        }

        /// <summary>
        /// Reads the next frame from the stream; what does not start like one is
        /// <see cref="ObdarioProtocolExceptionType.UnrequestedData"/>.
        /// </summary>
        public ObdarioResponse ReadObdarioResponse()
        {
            var header = new byte[2];
            ReadExact(header, 0, 1);
            if (header[0] != ObdarioFrame.StartByte)
                throw new ObdarioProtocolException(ObdarioProtocolExceptionType.UnrequestedData, new[] { header[0] });
            ReadExact(header, 1, 1);
            if (header[1] <= ObdarioFrame.HeaderLength)
                throw new ObdarioProtocolException(ObdarioProtocolExceptionType.UnrequestedData, header);
            var frame = new byte[header[1]];
            header.CopyTo(frame, 0);
            ReadExact(frame, 2, frame.Length - 2);
            if (ObdarioFrame.Checksum(frame, frame.Length - 1) != frame[frame.Length - 1])
                throw new ObdarioProtocolException(ObdarioProtocolExceptionType.Cs2, frame);
            return new ObdarioResponse(frame);
        }

        protected ObdarioResponse SendCommand(MEKCommand command, params byte[] data)
        {
            return SendCommand(command, command, data);
        }

        /// <summary>
        /// Writes the command, compares its echo and reads the reply; a failed command is sent again
        /// up to <see cref="MaxCommandTries"/> times.
        /// </summary>
        protected ObdarioResponse SendCommand(MEKCommand command, MEKCommand replyCommand, params byte[] data)
        {
            byte[] frame = ObdarioFrame.Build(ModuleAddress, command, 0, data);
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    ClearInBuffer();
                    Write(frame, 0, frame.Length);
                    var echo = new byte[frame.Length];
                    ReadExact(echo, 0, echo.Length);
                    if (!echo.SequenceEqual(frame))
                        throw new ObdarioProtocolException(ObdarioProtocolExceptionType.Echo, echo);
                    ObdarioResponse response = ReadObdarioResponse();
                    if (response.Command != replyCommand)
                        throw new ObdarioProtocolException(ObdarioProtocolExceptionType.UnexpectedResponse, response.RawData);
                    if (response.Status != 0)
                        throw new ObdarioProtocolException(ObdarioProtocolExceptionType.Nak, response.RawData);
                    return response;
                }
                catch (ObdarioIOException ex)
                {
                    if (attempt >= MaxCommandTries || ex is ConnectionClosedException)
                        throw;
                    // let the rest of a garbled answer arrive, it is dropped before the next try
                    Thread.Sleep(200);
                }
            }
        }
    }

    public enum DataOutputFormat : byte
    {
        ThreeByteBE = 3
    }

    public class ModuleCapabilities
    {
        private readonly byte _flags;

        public ModuleCapabilities(byte flags)
        {
            _flags = flags;
        }

        /// <summary>The module keeps its log in flash memory instead of the EEPROM.</summary>
        public bool UsesLargeMemory()
        {
            return (_flags & 1) != 0;
        }
    }

    public class GetVersionResponse
    {
        public GetVersionResponse(byte[] data)
        {
            Capabilities = new ModuleCapabilities(data[0]);
            ReadableModuleTypeVersion = Encoding.ASCII.GetString(data, 1, data.Length - 1);
        }

        public string ReadableModuleTypeVersion { get; private set; }

        public ModuleCapabilities Capabilities { get; private set; }
    }

    public class MemoryPartition
    {
        public MemoryPartition(byte[] data)
        {
            UpperTransponderBound = data[0] << 8 | data[1];
            LowerLogBound = data[2] << 8 | data[3];
            UpperLogBound = data[4] << 8 | data[5];
            OldestAndNextLogEntryPos = data[6] << 8 | data[7];
        }

        public int UpperTransponderBound { get; private set; }

        public int LowerLogBound { get; private set; }

        public int UpperLogBound { get; private set; }

        /// <summary>The position the next entry is written to, where the oldest entry stands.</summary>
        public int OldestAndNextLogEntryPos { get; private set; }

        public int NewestLogEntryPos
        {
            get { return OldestAndNextLogEntryPos > LowerLogBound ? OldestAndNextLogEntryPos - 1 : UpperLogBound; }
        }
    }

    public class ModuleStatus
    {
        public ModuleStatus(byte rawStatus)
        {
            RawStatus = rawStatus;
        }

        public byte RawStatus { get; private set; }

        public bool IsLoggedOn
        {
            get { return (RawStatus & 1) != 0; }
        }

        public bool IsCrash
        {
            get { return (RawStatus & 2) != 0; }
        }

        public bool IsSeated
        {
            get { return (RawStatus & 4) != 0; }
        }
    }

    public class LogEntry
    {
        public const uint EndMarker = 0xFFFFFF;

        public LogEntry(byte[] data)
        {
            Transponder = (uint)(data[0] << 16 | data[1] << 8 | data[2]);
        }

        public uint Transponder { get; private set; }

        public bool IsEndMarker()
        {
            return Transponder == EndMarker;
        }
    }

    public class AccGetStatusResponse
    {
        public AccGetStatusResponse(string version)
        {
            Version = version;
        }

        public string Version { get; private set; }
    }

    public static class MEKConverter
    {
        /// <summary>The EKM time at <paramref name="offset"/>; null when the bytes are no valid time.</summary>
        public static DateTime? ParseEKMTime(byte[] data, int offset)
        {
            try
            {
                return new DateTime(2000 + data[offset], data[offset + 1], data[offset + 2],
                    data[offset + 3], data[offset + 4], data[offset + 5]);
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
        }

        public static byte[] ToEKMTime(DateTime time)
        {
            return new[] { (byte)(time.Year - 2000), (byte)time.Month, (byte)time.Day,
                (byte)time.Hour, (byte)time.Minute, (byte)time.Second };
        }
    }

    /// <summary>The CS3 writes a time as the hexadecimal count of seconds since 1 January 2000.</summary>
    public static class Cs3Protocol
    {
        private static readonly DateTime Epoch = new DateTime(2000, 1, 1);

        public static DateTime DecodeTime(string value)
        {
            return Epoch.AddSeconds(Convert.ToUInt32(value, 16));
        }

        public static string EncodeTime(DateTime time)
        {
            return ((uint)(time - Epoch).TotalSeconds).ToString("X8");
        }
    }
}
