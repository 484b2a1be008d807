/*
 * Lists the module types, and tags each member with a key in Resources for its description. App
 * parses the stored last module type by member name, so renaming a member stops earlier stored
 * values from parsing.
 */
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Util;

namespace OBRELIA.Obdario.DiagnosticTool {
	/// <summary>
	/// The MEK module types.
	/// </summary>
	enum ModuleType {
		/// <summary>
		/// Unknown is member 0, so it is the value a ModuleType holds until one is set.
		/// </summary>
		[LocalizableDescription("ModuleType_Unknown", typeof(Resources))]
		Unknown,
		[LocalizableDescription("ModuleType_Basic", typeof(Resources))]
		Basic,
		[LocalizableDescription("ModuleType_BasicSmart", typeof(Resources))]
		BasicSmart,
		[LocalizableDescription("ModuleType_CrashPlus", typeof(Resources))]
		CrashPlus,
		[LocalizableDescription("ModuleType_CrashPlusRemote", typeof(Resources))]
		CrashPlusRemote,
		[LocalizableDescription("ModuleType_CrashCsIII", typeof(Resources))]
		CrashCsIII,
		[LocalizableDescription("ModuleType_CrashControl", typeof(Resources))]
		CrashControl
	}
}
