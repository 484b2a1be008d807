// Replacement for the maker's libraries OBRELIA.Obdario and OBRELIA.Obdario.CrashRemote: the IO controller
// of the Crash Plus Remote and V6 modules, which routes the stream to one of its controllers, and the
// text commands of the Crash Remote (CS3), carried in Obdario frames (see HybridConnection.cs).
// CS3 commands read "Name;" or "Name:V:value;"; it answers values as "OK:[KEY:value;KEY:value]" and its
// module id as plain text.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using OBRELIA.Obdario.Hybrid;
using OBRELIA.Obdario.Hybrid.CommandSets;

namespace OBRELIA.Obdario
{
    /// <summary>The controllers the IO controller can connect the stream to.</summary>
    public enum SelectableController : byte
    {
        Wlan = 1,
        MatchPortBg = 2,
        MatchportBgPro = 3,
        ElectricKey = 4,
        ElectricKeySerialAux = 5,
        Cs3 = 6
    }
}

namespace OBRELIA.Obdario.CrashRemote
{
    public class IoControllerConnection : HybridConnection
    {
        public IoControllerConnection(SerialPort serialPort)
            : base(serialPort)
        {
        }

        public IoControllerConnection(Socket socket)
            : base(socket)
        {
        }

        /// <summary>Restarts the IO controller; it answers with its boot lines, no frame.</summary>
        public void ResetIoController()
        {
            byte[] frame = ObdarioFrame.Build(ModuleAddress, MEKCommand.IoReset, 0);
            Write(frame, 0, frame.Length);
        }

        public void SelectController(SelectableController controller)
        {
            SendCommand(MEKCommand.IoSelectController, (byte)controller);
        }

        public void UnselectController()
        {
            SendCommand(MEKCommand.IoUnselectController);
        }

        public string Cs3ReadModuleID()
        {
            return Cs3Command("ReadModuleID;");
        }

        public string Cs3ReadStatus()
        {
            return Cs3Command("ReadStatus;");
        }

        public Cs3Info Cs3ReadInfo()
        {
            Dictionary<string, string> fields = Cs3Fields(Cs3Body(Cs3Command("ReadInfo;")));
            return new Cs3Info(int.Parse(fields["PR"]), int.Parse(fields["OH"]),
                Cs3Protocol.DecodeTime(fields["TI"]), Convert.ToInt32(fields["ER"], 16));
        }

        public Cs3Profile Cs3ReadProfile(int profile)
        {
            Dictionary<string, string> fields = Cs3Fields(Cs3Body(Cs3Command("ReadProfile:V:" + profile + ";")));
            return new Cs3Profile(fields["TT"], int.Parse(fields["P1"]), int.Parse(fields["P2"]));
        }

        /// <summary>The newest entry of the CS3 log, null when none is stored.</summary>
        public Cs3LogEntryResponse Cs3ReadLastLogEntry()
        {
            string entry = Cs3Body(Cs3Command("ReadLastLogEntry;"));
            return entry.Length == 0 ? null : new Cs3LogEntryResponse(entry);
        }

        public string Cs3ReadHistStat(int index)
        {
            return Cs3Body(Cs3Command("ReadHistStat:V:" + index + ";"));
        }

        public void Cs3TriggerCrashSignal()
        {
            Cs3Body(Cs3Command("TriggerCrashSignal;"));
        }

        private string Cs3Command(string command)
        {
            ObdarioResponse response = SendCommand(MEKCommand.EnterNonativeCommandMode, MEKCommand.ExitNonativeCommandMode,
                ObdarioFrame.NonNativeData(SelectableController.Cs3, command, true));
            return ObdarioFrame.NonNativeText(response.RawData);
        }

        private static string Cs3Body(string answer)
        {
            if (!answer.StartsWith("OK:[") || !answer.EndsWith("]"))
                throw new ObdarioProtocolException(ObdarioProtocolExceptionType.Nak, Encoding.ASCII.GetBytes(answer));
            return answer.Substring(4, answer.Length - 5);
        }

        internal static Dictionary<string, string> Cs3Fields(string answer)
        {
            return answer.Split(';').Select(field => field.Split(new[] { ':' }, 2))
                .ToDictionary(pair => pair[0], pair => pair.Length > 1 ? pair[1] : string.Empty);
        }
    }

    public class Cs3Info
    {
        public Cs3Info(int currentProfile, int operationHours, DateTime moduleTime, int errorCode)
        {
            CurrentProfile = currentProfile;
            OperationHours = operationHours;
            ModuleTime = moduleTime;
            ErrorCode = errorCode;
        }

        public int CurrentProfile { get; private set; }

        public int OperationHours { get; private set; }

        public DateTime ModuleTime { get; private set; }

        public int ErrorCode { get; private set; }
    }

    public class Cs3Profile
    {
        public Cs3Profile(string teachText, int para1, int para2)
        {
            TeachText = teachText;
            Para1 = para1;
            Para2 = para2;
        }

        public string TeachText { get; private set; }

        public int Para1 { get; private set; }

        public int Para2 { get; private set; }
    }

    /// <summary>A CS3 log entry as "N:number;TI:time;EV:event".</summary>
    public class Cs3LogEntryResponse
    {
        public Cs3LogEntryResponse(string rawText)
        {
            RawText = rawText;
        }

        public string RawText { get; private set; }

        public string ToReadableString()
        {
            Dictionary<string, string> fields = IoControllerConnection.Cs3Fields(RawText);
            return string.Format("No. {0}, {1}, event {2}", int.Parse(fields["N"]),
                Cs3Protocol.DecodeTime(fields["TI"]), fields["EV"]);
        }

        public override bool Equals(object obj)
        {
            var other = obj as Cs3LogEntryResponse;
            return other != null && other.RawText == RawText;
        }

        public override int GetHashCode()
        {
            return RawText.GetHashCode();
        }
    }
}
