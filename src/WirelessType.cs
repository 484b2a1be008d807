/*
 * Lists the wireless parts a module can have, and tags each member with a key in Resources for its
 * description. App parses the stored last wireless type by member name, and TestSuiteFactory uses
 * these members to choose connect steps and suites.
 */
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Util;

namespace OBRELIA.Obdario.DiagnosticTool {
	/// <summary>
	/// The wireless part of a module.
	/// </summary>
	enum WirelessType {
		[LocalizableDescription("WirelessType_Unknown", typeof(Resources))]
		Unknown,
		[LocalizableDescription("WirelessType_None", typeof(Resources))]
		None,
		[LocalizableDescription("WirelessType_Bluetooth", typeof(Resources))]
		Bluetooth,
		[LocalizableDescription("WirelessType_MatchPortBg", typeof(Resources))]
		MatchPortBg,
		[LocalizableDescription("WirelessType_MatchPortBgPro", typeof(Resources))]
		MatchPortBgPro,
		[LocalizableDescription("WirelessType_V6WiFi", typeof(Resources))]
		V6WiFi,
		[LocalizableDescription("WirelessType_V6Bluetooth", typeof(Resources))]
		V6Bluetooth
	}
}
