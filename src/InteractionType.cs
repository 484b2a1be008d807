/*
 * Lists the ways a module's wireless part takes part in the communication, and tags each member
 * with a key in Resources for its description. App parses a stored setting by member name, so
 * renaming a member stops earlier stored values from parsing.
 */
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Util;

namespace OBRELIA.Obdario.DiagnosticTool {
	/// <summary>
	/// How a module's wireless part takes part in the communication.
	/// </summary>
	enum InteractionType {
		[LocalizableDescription("InteractionType_Unknown", typeof(Resources))]
		Unknown,
		[LocalizableDescription("InteractionType_Active", typeof(Resources))]
		Active,
		[LocalizableDescription("InteractionType_Passive", typeof(Resources))]
		Passive,
		[LocalizableDescription("InteractionType_Wired", typeof(Resources))]
		Wired,
		[LocalizableDescription("InteractionType_Wireless", typeof(Resources))]
		Wireless,
		[LocalizableDescription("InteractionType_NotApplicable", typeof(Resources))]
		NotApplicable
	}
}
