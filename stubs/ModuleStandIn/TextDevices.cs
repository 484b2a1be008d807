// Stand-in for an Obdario module (hardware): the text devices the IO controller connects the stream to,
// the MatchPort b/g (monitor mode), the MatchPort b/g Pro (command line) and the V6 module's console.
// Their pings are real (a reply a second), the V6 console runs the machine's ping and traceroute.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Security;
using System.Text;
using System.Threading;

namespace ModuleStandIn
{
    internal abstract class TextDevice
    {
        private readonly StringBuilder _commandLine = new StringBuilder();
        private volatile bool _pinging;

        protected TextDevice(Session session, ModuleOptions options)
        {
            Session = session;
            Options = options;
        }

        protected Session Session { get; private set; }

        protected ModuleOptions Options { get; private set; }

        /// <summary>
        /// The echoed command line: the command when <paramref name="c"/> ends it, else null.
        /// A key during a ping ends the ping.
        /// </summary>
        protected string CommandLine(char c)
        {
            if (_pinging)
            {
                _pinging = false;
                return null;
            }
            if (c != '\r')
            {
                _commandLine.Append(c);
                Session.Write(c.ToString());
                return null;
            }
            string command = _commandLine.ToString();
            _commandLine.Clear();
            Session.Write("\r\n");
            return command;
        }

        /// <summary>A character that reaches the device.</summary>
        public abstract void Receive(char c);

        /// <summary>Pings <paramref name="address"/> once a second and writes each result, until a key comes (<see cref="CommandLine"/>).</summary>
        protected void StartPing(string address, Func<int, PingReply, string> resultLine, string end)
        {
            _pinging = true;
            new Thread(() =>
            {
                try
                {
                    using (var ping = new Ping())
                    {
                        for (int sequence = 1; _pinging; sequence++)
                        {
                            PingReply reply = ping.Send(address, 1000);
                            Session.Write(resultLine(sequence, reply.Status == IPStatus.Success ? reply : null));
                            Thread.Sleep(1000);
                        }
                    }
                    Session.Write(end);
                }
                catch (Exception)
                {
                    // the connection was closed, or the address is no address
                    _pinging = false;
                }
            }) { IsBackground = true }.Start();
        }
    }

    /// <summary>The MatchPort b/g: its setup banner ('x' while it starts) and its monitor mode ('z').</summary>
    internal class MatchPortBg : TextDevice
    {
        private readonly byte[][] _records = new byte[10][];
        private bool _monitorMode;

        public MatchPortBg(Session session, ModuleOptions options)
            : base(session, options)
        {
            for (int i = 0; i < _records.Length; i++)
                _records[i] = new byte[128];
            // record 0: own IP address (0.0.0.0: DHCP) and at 72 the MEKM address;
            // record 8: at 2 the security (WPA2, PSK, CCMP group), from 3 the SSID, at 69 the pairwise cipher (CCMP)
            IPAddress.Parse(options.Server).GetAddressBytes().CopyTo(_records[0], 72);
            _records[8][2] = 0x87;
            Encoding.ASCII.GetBytes(options.Ssid).Take(32).ToArray().CopyTo(_records[8], 3);
            _records[8][69] = 8;
        }

        public override void Receive(char c)
        {
            if (!_monitorMode)
            {
                // no DTR pulse reaches the stand-in: it takes the mode characters as a MatchPort that has just restarted
                if (c == 'x')
                {
                    Session.Write("MatchPort b/g\r\nSoftware version " + Options.MatchPortVersion + " \r\nPress Enter for Setup Mode\r\n");
                }
                else if (c == 'z')
                {
                    _monitorMode = true;
                    Session.Write("***\n\r0>");
                }
                return;
            }
            string command = CommandLine(c);
            if (command == null)
                return;
            if (command.Length == 2 && command[0] == 'G' && char.IsDigit(command[1]))
            {
                Session.Write(HexRecord(_records[command[1] - '0']) + "0>");
            }
            else if (command.StartsWith("PI "))
            {
                StartPing(command.Substring(3), (sequence, reply) => string.Format("Seq {0:D3}: {1}\r\n", sequence,
                    reply != null ? reply.RoundtripTime + "ms" : "no answer"), "\r\n0>");
            }
            else if (command == "QU")
            {
                _monitorMode = false; // it leaves the monitor and restarts
            }
            else
            {
                Session.Write("?\r\n0>");
            }
        }

        /// <summary>A configuration record as hex lines ":LLOOOO10data", ending with ":00000001FF".</summary>
        private static string HexRecord(byte[] record)
        {
            var text = new StringBuilder();
            for (int offset = 0; offset < record.Length; offset += 16)
            {
                int length = Math.Min(16, record.Length - offset);
                text.AppendFormat(":{0:X2}{1:X4}10", length, offset);
                for (int i = 0; i < length; i++)
                    text.Append(record[offset + i].ToString("X2"));
                text.Append("\r\n");
            }
            return text.Append(":00000001FF\r\n").ToString();
        }
    }

    /// <summary>The MatchPort b/g Pro: '!' while it starts, "xyz", its configuration password, its command line.</summary>
    internal class MatchPortBgPro : TextDevice
    {
        private static readonly string[] Prompts = { ">>", "(enable)##", "(xml)##" };
        private readonly StringBuilder _line = new StringBuilder();
        private State _state;
        private int _level;

        public MatchPortBgPro(Session session, ModuleOptions options)
            : base(session, options)
        {
        }

        private enum State
        {
            Running,
            AwaitXyz,
            AwaitPassword,
            CommandLine
        }

        public override void Receive(char c)
        {
            switch (_state)
            {
                case State.Running:
                    // no DTR pulse reaches the stand-in: it answers '!' as a MatchPort that has just restarted
                    if (c == '!')
                    {
                        Session.Write("!");
                        _line.Clear();
                        _state = State.AwaitXyz;
                    }
                    return;
                case State.AwaitXyz:
                    if (c == '!')
                        return;
                    _line.Append(c);
                    Session.Write(c.ToString());
                    if (!_line.ToString().EndsWith("xyz"))
                        return;
                    _line.Clear();
                    if (string.IsNullOrEmpty(Options.ConfigPassword))
                        EnterCommandLine();
                    else
                    {
                        _state = State.AwaitPassword;
                        Session.Write("Password :");
                    }
                    return;
                case State.AwaitPassword:
                    if (c != '\r')
                    {
                        _line.Append(c);
                        return;
                    }
                    bool right = _line.ToString() == Options.ConfigPassword;
                    _line.Clear();
                    Session.Write("\r\n");
                    if (right)
                        EnterCommandLine();
                    else
                        Session.Write("Password :");
                    return;
            }

            string command = CommandLine(c);
            if (command != null)
                Execute(command);
        }

        private void EnterCommandLine()
        {
            _state = State.CommandLine;
            _level = 0;
            Session.Write(Prompts[0]);
        }

        private void Execute(string command)
        {
            if (command == "exit")
            {
                if (_level == 0)
                {
                    _state = State.Running;
                    Session.Write("Exiting command mode\r\n");
                    return;
                }
                _level--;
            }
            else if (_level == 0 && command == "enable")
            {
                _level = 1;
            }
            else if (_level == 1 && command == "show")
            {
                Session.Write("Product Type        : MatchPort b/g Pro\r\nFW Version / Date   : " + Options.MatchPortProVersion + "\r\n");
            }
            else if (_level == 1 && command == "xml")
            {
                _level = 2;
            }
            else if (_level == 1 && command.StartsWith("ping "))
            {
                string address = command.Substring(5);
                Session.Write("Type any key to exit.\r\n");
                StartPing(address, (sequence, reply) => reply != null
                    ? string.Format("Reply from {0}: time={1}ms\r\n", address, reply.RoundtripTime)
                    : "Request timed out.\r\n", "\r\n" + Prompts[1]);
                return;
            }
            else if (_level == 2 && command == "xcr dump \"tunnel connect:2\"")
            {
                Session.Write("<?xml version=\"1.0\" standalone=\"yes\"?>\r\n<configrecord version=\"0.1.0.1\">\r\n"
                    + "<configgroup name = \"tunnel connect\" instance = \"2\">\r\n<configitem name = \"host\" instance = \"1\">\r\n"
                    + "<value name = \"address\">" + SecurityElement.Escape(Options.Server) + "</value>\r\n"
                    + "</configitem>\r\n</configgroup>\r\n</configrecord>\r\n");
            }
            else
            {
                Session.Write("Unknown command.\r\n");
            }
            Session.Write(Prompts[_level]);
        }
    }

    /// <summary>The V6 module's serial console: login, then a shell with the commands the program uses.</summary>
    internal class V6Console : TextDevice
    {
        private const string Prompt = "root@SystemV6:~# ";
        private readonly StringBuilder _line = new StringBuilder();
        private State _state;
        private string _user;
        private bool _lastWasCarriageReturn;

        public V6Console(Session session, ModuleOptions options)
            : base(session, options)
        {
        }

        private enum State
        {
            Login,
            Password,
            Shell
        }

        public override void Receive(char c)
        {
            bool lineFeedOfLineEnd = c == '\n' && _lastWasCarriageReturn;
            _lastWasCarriageReturn = c == '\r';
            if (lineFeedOfLineEnd)
                return;
            // Other control characters, backspace among them, are dropped, and DEL (0x7F) passes
            // this check and is stored in the line, so no key edits the line the way a terminal's
            // erase key does.
            if (c != '\r' && c != '\n' && c < ' ')
            {
                if (_state == State.Shell && c == '\x03')
                {
                    _line.Clear();
                    Session.Write("^C\r\n" + Prompt);
                }
                else if (_state == State.Shell && c == '\x04' && _line.Length == 0)
                {
                    Logout();
                }
                return;
            }
            if (c != '\r' && c != '\n')
            {
                _line.Append(c);
                if (_state != State.Password)
                    Session.Write(c.ToString());
                return;
            }

            string line = _line.ToString();
            _line.Clear();
            Session.Write("\r\n");
            switch (_state)
            {
                case State.Login:
                    if (line.Length == 0)
                    {
                        Session.Write("SystemV6 login: ");
                    }
                    else
                    {
                        _user = line;
                        _state = State.Password;
                        Session.Write("Password: ");
                    }
                    break;
                case State.Password:
                    if (_user == Options.Login && line == Options.Password)
                    {
                        _state = State.Shell;
                        Session.Write(Prompt);
                    }
                    else
                    {
                        _state = State.Login;
                        Session.Write("Login incorrect\r\nSystemV6 login: ");
                    }
                    break;
                default:
                    Execute(line);
                    break;
            }
        }

        private void Logout()
        {
            _state = State.Login;
            Session.Write("logout\r\n\r\nSystemV6 login: ");
        }

        private void Execute(string line)
        {
            string[] words = ShellWords(line);
            bool wifi = Options.Wireless == "V6WiFi";
            string output;
            // Commands are matched on the whole raw line, so "exit 0" or "v6  --version" with a
            // doubled blank gives "not found", where a POSIX shell would split the words first and
            // accept both.
            if (words.Length == 0)
                output = string.Empty;
            else if (line == "exit")
            {
                Logout();
                return;
            }
            else if (line == "cat /etc/v6.conf")
                output = "<Moduldaten>\r\n" + (wifi
                    ? "  <ssid>" + Options.Ssid + "</ssid>\r\n  <server>" + Options.Server + "</server>\r\n"
                    : "  <Bluetooth>" + Options.BluetoothAddress + "</Bluetooth>\r\n") + "</Moduldaten>\r\n";
            else if (line == "v6 --version")
                output = "v6 (version " + Options.V6Version + ")\r\n";
            else if (wifi && line == "wpa_cli scan")
                output = "OK\r\n";
            else if (wifi && line == "wpa_cli scan_results")
                output = "bssid / frequency / signal level / flags / ssid\r\n00:20:4a:6d:5e:01\t2437\t-48\t[WPA2-PSK-CCMP][ESS]\t" + Options.Ssid + "\r\n";
            else if (!wifi && line == "hciconfig")
                output = "hci0:\tType: Primary  Bus: UART\r\n\tUP RUNNING\r\n";
            else if (!wifi && line == "hcitool scan")
                output = "Scanning ...\r\n\t" + Options.BluetoothAddress + "\tMEKM\r\n";
            else if (words[0] == "ping" || words[0] == "traceroute")
                output = Run(words);
            else
                output = "-sh: " + words[0] + ": not found\r\n";
            Session.Write(output + Prompt);
        }

        /// <summary>Runs the machine's program, as the module's shell does.</summary>
        private static string Run(string[] words)
        {
            var start = new ProcessStartInfo(words[0], string.Join(" ", words.Skip(1).Select(word => "\"" + word + "\"")))
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
            try
            {
                using (Process process = Process.Start(start))
                {
                    string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    return output.Replace("\r\n", "\n").Replace("\n", "\r\n");
                }
            }
            catch (Win32Exception)
            {
                return "-sh: " + words[0] + ": not found\r\n";
            }
        }

        /// <summary>Splits a shell command line into its words: blanks separate them, '...' quotes, \ escapes.</summary>
        private static string[] ShellWords(string line)
        {
            // Unlike a POSIX shell, tabs do not separate words and double quotes stay ordinary
            // characters; an unclosed single quote or a trailing backslash just ends the word,
            // where a shell would wait for more input.
            var words = new List<string>();
            var word = new StringBuilder();
            bool inWord = false, quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted)
                {
                    if (c == '\'')
                        quoted = false;
                    else
                        word.Append(c);
                }
                else if (c == ' ')
                {
                    if (inWord)
                        words.Add(word.ToString());
                    word.Clear();
                    inWord = false;
                }
                else
                {
                    inWord = true;
                    if (c == '\'')
                        quoted = true;
                    else if (c == '\\' && i + 1 < line.Length)
                        word.Append(line[++i]);
                    else
                        word.Append(c);
                }
            }
            if (inWord)
                words.Add(word.ToString());
            return words.ToArray();
        }
    }
}
