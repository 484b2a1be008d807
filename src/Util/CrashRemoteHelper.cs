/*
 * Splits a version string into serial number, version and date; a string starting with "CS" is
 * taken as a CS-III version with no serial or date, so only Version is set.
 */
using System;

namespace OBRELIA.Obdario.DiagnosticTool.Util
{
    static class CrashRemoteHelper
    {
        public static CrashRemoteId ParseIdString(string cs3Version)
        {
            if (!cs3Version.StartsWith("CS"))
            {
                // The serial ends at the first space and the date starts after the last one, so "A
                // B C D" gives serial A, version "B C" and date D.
                var serialEndIndex = cs3Version.IndexOf(' ');
                var dateBeginIndex = cs3Version.LastIndexOf(' ');

                return new CrashRemoteId
                           {
                               SerialNo = cs3Version.Substring(0, serialEndIndex),
                               Version = cs3Version.Substring(serialEndIndex+1, dateBeginIndex - serialEndIndex - 1),
                               Date = cs3Version.Substring(dateBeginIndex+1),
                           };
            }
            
            // It is a CS-III, no serial no.
            return new CrashRemoteId
                {
                    SerialNo = null,
                    Version = cs3Version,
                    Date = null
                };
        }
    }
}
