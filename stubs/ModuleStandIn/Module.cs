// Stand-in for an Obdario module (hardware): it listens on a TCP address and port and answers as the
// module of its ModuleOptions would, from its own state: the hybrid board (echo, Obdario frames, log, crash
// flag, clock), the ACC, the IO controller (controller selection, restart with boot lines and CS3 clock
// sync) and the Crash Remote (CS3). The frames are those of stubs/Obrelia (ObdarioFrame).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using OBRELIA.Obdario;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.Hybrid;
using OBRELIA.Obdario.Hybrid.CommandSets;

namespace ModuleStandIn
{
    public class Module : IDisposable
    {
        private const int UpperTransponderBound = 0x00FF;
        private const int LowerLogBound = 0x0100;
        private const int UpperLogBound = 0x01FF;
        internal const byte Refused = 1;

        private readonly TcpListener _listener;
        private readonly List<Session> _sessions = new List<Session>();
        private readonly object _state = new object();
        private readonly uint[] _log = Enumerable.Repeat(LogEntry.EndMarker, UpperLogBound - LowerLogBound + 1).ToArray();
        private readonly List<string> _cs3Log = new List<string>();
        private readonly int[] _histogram = new int[101];
        private readonly DateTime _poweredUp = DateTime.Now;
        private int _nextLogPos = LowerLogBound;
        private bool _crash;
        private TimeSpan _cs3ClockOffset;

        public Module(ModuleOptions options)
        {
            Options = options;
            _listener = new TcpListener(IPAddress.Parse(options.Address), options.Port);
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        }

        public ModuleOptions Options { get; private set; }

        public void Start()
        {
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Stop();
            lock (_sessions)
            {
                foreach (Session session in _sessions)
                    session.Close();
            }
        }

        private void Accept()
        {
            while (true)
            {
                Socket socket;
                try
                {
                    socket = _listener.AcceptSocket();
                }
                catch (SocketException)
                {
                    return; // stopped
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                var session = new Session(this, socket);
                lock (_sessions)
                    _sessions.Add(session);
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }

        /// <summary>The reply frame of the hybrid board, the ACC or the CS3 to a request frame.</summary>
        internal byte[] Answer(byte[] frame)
        {
            var command = (MEKCommand)frame[4];
            byte[] data = ObdarioFrame.Data(frame);
            lock (_state)
            {
                switch (command)
                {
                    case MEKCommand.GetModuleAddress:
                    case MEKCommand.SetStatusAddress:
                        return Reply(command);
                    case MEKCommand.GetVersion:
                        return Reply(command, new[] { (byte)(Options.LargeMemory ? 1 : 0) }.Concat(Encoding.ASCII.GetBytes(Options.HybridVersion)).ToArray());
                    case MEKCommand.ReadMemoryPartition:
                        return Reply(command, Words(UpperTransponderBound, LowerLogBound, UpperLogBound, _nextLogPos));
                    case MEKCommand.GetModuleStatus:
                        return Reply(command, (byte)(_crash ? 2 : 0));
                    case MEKCommand.ReadClock:
                    case MEKCommand.AccGetTime:
                        return Reply(command, MEKConverter.ToEKMTime(DateTime.Now));
                    case MEKCommand.ClearCrash:
                        _crash = false;
                        return Reply(command);
                    case MEKCommand.ReadLogEntryFromFlash when Options.LargeMemory:
                    case MEKCommand.ReadLogEntryFromEEProm when !Options.LargeMemory:
                        int position = data[0] << 8 | data[1];
                        uint transponder = position >= LowerLogBound && position <= UpperLogBound ? _log[position - LowerLogBound] : LogEntry.EndMarker;
                        return Reply(command, (byte)(transponder >> 16), (byte)(transponder >> 8), (byte)transponder);
                    case MEKCommand.AccGetStatus when Options.IsActive:
                        return Reply(command, Encoding.ASCII.GetBytes(Options.HasIoController ? Options.IpWlanVersion : Options.AccVersionLine));
                    case MEKCommand.EnterNonativeCommandMode when Options.HasCs3 && data[0] == (byte)SelectableController.Cs3:
                        return Build(MEKCommand.ExitNonativeCommandMode, 0,
                            ObdarioFrame.NonNativeData(SelectableController.Cs3, Cs3Answer(ObdarioFrame.NonNativeText(frame)), false));
                    default:
                        return Build(command == MEKCommand.EnterNonativeCommandMode ? MEKCommand.ExitNonativeCommandMode : command, Refused);
                }
            }
        }

        /// <summary>The CS3's answer to a text command "Name;" or "Name:V:value;".</summary>
        private string Cs3Answer(string command)
        {
            string[] parts = command.TrimEnd(';').Split(new[] { ":V:" }, 2, StringSplitOptions.None);
            int value = parts.Length > 1 ? int.Parse(parts[1]) : 0;
            switch (parts[0])
            {
                case "ReadModuleID":
                    return Cs3Id;
                case "ReadStatus":
                    return string.Format("OK:[ST:{0:X2};HW:{1:X2};ER:{2:X2};CHS:{3:X4}]", _crash ? 1 : 0,
                        Options.Cs3Hardware, Options.Cs3ErrorCode, Enumerable.Range(1, 4).Sum(p => ProfileText(p).Sum(c => c)) & 0xFFFF);
                case "ReadInfo":
                    return string.Format("OK:[PR:{0};OH:{1};TI:{2};ER:{3:X2}]", Options.Cs3Profile,
                        (int)(DateTime.Now - _poweredUp).TotalHours, Cs3Protocol.EncodeTime(Cs3Clock), Options.Cs3ErrorCode);
                case "ReadProfile" when value >= 1 && value <= 4:
                    return "OK:[" + ProfileText(value) + "]";
                case "ReadLastLogEntry":
                    return "OK:[" + _cs3Log.LastOrDefault() + "]";
                case "ReadHistStat" when value >= 0 && value < _histogram.Length:
                    return string.Format("OK:[{0};{1}]", value, _histogram[value]);
                case "TriggerCrashSignal":
                    // the crash signal reaches the hybrid board, which logs it as transponder 2
                    _crash = true;
                    _log[_nextLogPos - LowerLogBound] = 2;
                    _nextLogPos = _nextLogPos == UpperLogBound ? LowerLogBound : _nextLogPos + 1;
                    _cs3Log.Add(string.Format("N:{0:D4};TI:{1};EV:01", _cs3Log.Count + 1, Cs3Protocol.EncodeTime(Cs3Clock)));
                    _histogram[_histogram.Length - 1]++;
                    return "OK:[]";
                default:
                    return "ERR:[" + parts[0] + "]";
            }
        }

        private static string ProfileText(int profile)
        {
            return string.Format("TT:Profile {0};P1:{1};P2:{2}", profile, 10 * profile, 100 + profile);
        }

        private string Cs3Id
        {
            get { return Options.Cs3SerialNo + " " + Options.Cs3Version + " " + Options.Cs3Date; }
        }

        private DateTime Cs3Clock
        {
            get { return DateTime.Now + _cs3ClockOffset; }
        }

        /// <summary>What the IO controller prints when it starts, then (with a CS3) the CS3 clock sync.</summary>
        internal void Boot(Session session)
        {
            var boot = new StringBuilder("IO controller restart\r\n");
            boot.Append("Id:[" + Options.IoVersion + "]\r\n\r\n");
            if (Options.HasCs3)
                boot.Append("Id:[" + Cs3Id + "]\r\n\r\n");
            boot.Append("Id:[ IP-WLAN V:" + Options.IpWlanVersion + " " + (Options.ModuleType == "CrashCsIII" ? "CS-III" : Options.ModuleType) + " ]\r\n\r\n");
            boot.Append("Boot completed\r\n\r\n");
            session.Write(boot.ToString());
            if (!Options.HasCs3)
                return;

            Thread.Sleep(1000);
            // the IO controller reads the hybrid's time and sets the CS3 clock to it; the CS3 answers its time
            DateTime now = DateTime.Now;
            DateTime hybridTime = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
            session.Write(Build(MEKCommand.AccGetTime, 0, MEKConverter.ToEKMTime(hybridTime)));
            string setClock = "SetClock:V:" + Cs3Protocol.EncodeTime(hybridTime) + ";";
            session.Write(Build(MEKCommand.EnterNonativeCommandMode, 0, ObdarioFrame.NonNativeData(SelectableController.Cs3, setClock, true)));
            lock (_state)
                _cs3ClockOffset = hybridTime - DateTime.Now;
            session.Write(Build(MEKCommand.ExitNonativeCommandMode, 0, ObdarioFrame.NonNativeData(SelectableController.Cs3,
                hybridTime.ToString("HH:mm:ss-dd.MM.yyyy", CultureInfo.InvariantCulture), false)));
        }

        internal byte[] Build(MEKCommand command, byte status, params byte[] data)
        {
            return ObdarioFrame.Build(Options.HybridAddress, command, status, data);
        }

        private byte[] Reply(MEKCommand command, params byte[] data)
        {
            return Build(command, 0, data);
        }

        private static byte[] Words(params int[] words)
        {
            return words.SelectMany(word => new[] { (byte)(word >> 8), (byte)word }).ToArray();
        }
    }

    /// <summary>
    /// One connection to the module. Frames go to the module's parts, other bytes to the text device the
    /// IO controller has selected, else to the hybrid board, which echoes them.
    /// </summary>
    internal class Session
    {
        private readonly Module _module;
        private readonly Socket _socket;
        private readonly object _writeLock = new object();
        private TextDevice _selected;

        public Session(Module module, Socket socket)
        {
            _module = module;
            _socket = socket;
        }

        public void Run()
        {
            ModuleOptions options = _module.Options;
            // no DTR pulse reaches the stand-in: opening the cable is the power-up, when an ACC prints its version
            if (options.Cable && options.IsActive && !options.HasIoController)
                Later(500, () => Write(options.AccVersionLine + "\r\n"));

            var frame = new List<byte>();
            var buffer = new byte[4096];
            try
            {
                int read;
                while ((read = _socket.Receive(buffer)) > 0)
                {
                    for (int i = 0; i < read; i++)
                    {
                        byte b = buffer[i];
                        if (frame.Count > 0 || b == ObdarioFrame.StartByte)
                        {
                            frame.Add(b);
                            if (frame.Count == 2 && b <= ObdarioFrame.HeaderLength)
                                frame.Clear();
                            else if (frame.Count > 2 && frame.Count == frame[1])
                            {
                                Handle(frame.ToArray());
                                frame.Clear();
                            }
                        }
                        else if (_selected != null)
                            _selected.Receive((char)b);
                        else
                            Write(new[] { b });
                    }
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            Close();
        }

        private void Handle(byte[] frame)
        {
            if (ObdarioFrame.Checksum(frame, frame.Length - 1) != frame[frame.Length - 1])
                return; // a garbled frame is dropped
            Write(frame); // the hybrid board echoes it
            var command = (MEKCommand)frame[4];
            byte[] data = ObdarioFrame.Data(frame);
            ModuleOptions options = _module.Options;
            switch (command)
            {
                case MEKCommand.IoReset when options.HasIoController:
                    _selected = null;
                    Later(3000, () => _module.Boot(this));
                    break;
                case MEKCommand.IoSelectController when options.HasIoController:
                    TextDevice device;
                    if (!TrySelect((SelectableController)data[0], out device))
                    {
                        Write(_module.Build(command, Module.Refused));
                        break;
                    }
                    _selected = device;
                    Write(_module.Build(command, 0));
                    break;
                case MEKCommand.IoUnselectController when options.HasIoController:
                    _selected = null;
                    Write(_module.Build(command, 0));
                    break;
                default:
                    Write(_module.Answer(frame));
                    break;
            }
        }

        /// <summary>The device the IO controller connects for <paramref name="controller"/>; null for the frame parts.</summary>
        private bool TrySelect(SelectableController controller, out TextDevice device)
        {
            string wireless = _module.Options.Wireless;
            device = null;
            switch (controller)
            {
                case SelectableController.ElectricKey:
                case SelectableController.Cs3:
                    return controller != SelectableController.Cs3 || _module.Options.HasCs3;
                case SelectableController.MatchPortBg when wireless == "MatchPortBg":
                case SelectableController.Wlan when wireless == "MatchPortBg":
                    device = new MatchPortBg(this, _module.Options);
                    return true;
                case SelectableController.MatchportBgPro when wireless == "MatchPortBgPro":
                case SelectableController.Wlan when wireless == "MatchPortBgPro":
                    device = new MatchPortBgPro(this, _module.Options);
                    return true;
                case SelectableController.ElectricKeySerialAux when wireless.StartsWith("V6"):
                case SelectableController.Wlan when wireless.StartsWith("V6"):
                    device = new V6Console(this, _module.Options);
                    return true;
                default:
                    return false;
            }
        }

        public void Write(byte[] bytes)
        {
            lock (_writeLock)
                _socket.Send(bytes);
        }

        public void Write(string text)
        {
            Write(Encoding.ASCII.GetBytes(text));
        }

        /// <summary>Does <paramref name="action"/> after <paramref name="milliseconds"/>, while the connection lasts.</summary>
        public void Later(int milliseconds, Action action)
        {
            new Thread(() =>
            {
                Thread.Sleep(milliseconds);
                try
                {
                    action();
                }
                catch (SocketException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public void Close()
        {
            _socket.Close();
        }
    }
}
