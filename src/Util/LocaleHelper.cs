/*
 * Applies the culture named in the LanguageOverride setting to both formatting and UI resources of
 * the calling thread; an empty setting leaves the thread's cultures unchanged.
 */
using System.Globalization;
using System.Threading;
using OBRELIA.Obdario.DiagnosticTool.Properties;

namespace OBRELIA.Obdario.DiagnosticTool.Util
{
    internal static class LocaleHelper
    {
        public static void SetCurrentThreadLocale()
        {
            if (!string.IsNullOrEmpty(Settings.Default.LanguageOverride))
            {
                // An unrecognised culture name makes the CultureInfo constructor throw.
                var overriddenCulture = new CultureInfo(Settings.Default.LanguageOverride);
                Thread.CurrentThread.CurrentCulture = overriddenCulture;
                Thread.CurrentThread.CurrentUICulture = overriddenCulture;
            }
        }
    }
}
