/*
 * Holds a chosen module as three enum values, each Unknown until set, and derives capability flags
 * from them. IsV6 and IsAnyMatchPort test the wireless kind, and HasIoBoard and IsAccWiFi build on
 * them. ToString joins the localized descriptions with spaces, but names a CrashPlusRemote with no
 * wireless as cable-only.
 */
using OBRELIA.Util;

namespace OBRELIA.Obdario.DiagnosticTool {
	class SelectedModuleType {
		public SelectedModuleType() {
			ModuleType =  ModuleType.Unknown;
			InteractionType = InteractionType.Unknown;
			WirelessType = WirelessType.Unknown;
		}

		public ModuleType ModuleType {
			get;
			set;
		}

		public InteractionType InteractionType {
			get;
			set;
		}

		public WirelessType WirelessType {
			get;
			set;
		}

		public bool IsActive {
			get { return InteractionType == InteractionType.Active; }
		}

		public bool HasIoBoard {
			// True for CrashPlusRemote with any wireless kind, or for any module whose wireless
			// kind is V6.
			get { return ModuleType == ModuleType.CrashPlusRemote  || IsV6; }
		}

		public bool IsV6 {
			get { return WirelessType == WirelessType.V6WiFi || WirelessType == WirelessType.V6Bluetooth; }
		}

		public bool IsAccWiFi {
			get { return IsAnyMatchPort && InteractionType == InteractionType.Active; }
		}

		public bool IsAnyMatchPort {
			get { return WirelessType == WirelessType.MatchPortBg || WirelessType == WirelessType.MatchPortBgPro; }
		}

		public override string ToString() {
			if (ModuleType == ModuleType.CrashPlusRemote && WirelessType == WirelessType.None) {
				return EnumDescConverter.GetLocalizableEnumDescription(ModuleType) + " " +
					OBRELIA.Obdario.DiagnosticTool.Properties.Resources.Cs3_NameCableOnly;
			}

			return EnumDescConverter.GetLocalizableEnumDescription(ModuleType) + " " +
				EnumDescConverter.GetLocalizableEnumDescription(InteractionType) + " " +
				EnumDescConverter.GetLocalizableEnumDescription(WirelessType);
		}
	}
}
