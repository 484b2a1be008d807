/*
 * Masks the two characters after a four-character code plus "IP" with "xx", so " V:ABCDIPEF "
 * becomes " V:ABCDIPxx "; the second method does the same only at the string start, without "V:"
 * and spaces.
 */
using System.Text.RegularExpressions;

namespace OBRELIA.Obdario.DiagnosticTool.Util
{
    static class IpWlanVersionHelper
    {
        public static string RemoveConfigPart(string readVersion)
        {
            Regex regex = new Regex(" (V:\\w{4}IP)\\w{2} ");
            return regex.Replace(readVersion, " $1xx ");
        }

        public static string RemoveConfigPartAccCommand(string readVersion)
        {
            Regex regex = new Regex("^(\\w{4}IP)\\w{2}");
            return regex.Replace(readVersion, "$1xx");
        }
    }
}
