using System;
using System.Text;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Properties;

namespace OBRELIA.Obdario.DiagnosticTool.Tests.CrashRemote
{
    /// <summary>
    /// Test that reads the histogram statistics of the module.
    /// </summary>
    internal class ReadStatistics : TestTreeEntry
    {

        public ReadStatistics()
            : base( Resources.Test_Cs3_ReadStatistics, false )
        {
        }

        public override TestResult Perform( IoControllerConnection connection )
        {
            // The bound is inclusive, giving 101 reads for indices 0 through 100. Semicolons
            // become tabs so that DetailsToHtml can split each line into table cells.
            for (int i = 0; i <= 100; i++)
            {
                String s = connection.Cs3ReadHistStat( i );
                LogLine( s.Replace( ";", "\t" ) );
            }


            return new TestResult( TestTreeEntryStatus.Success, Resources.OK );
        }

        /// <summary>
        /// Layouts the
        /// <see cref="TestTreeEntry.LogLines"/> in a table of 50 lines of hitogram (plus
        /// 1 line for the differential error)
        /// </summary>
        /// <remarks>
        /// This method is overriden because normal one generates one line in the html per entry
        /// in the 
        /// <see cref="TestTreeEntry.LogLines"/>
        /// and this would generate a large html file
        /// </remarks>
        /// <returns></returns>
        protected override string DetailsToHtml()
        {
            // Precondition: LogLines holds at least one line. LogLines[0] is indexed without a
            // check.
            StringBuilder html = new StringBuilder();

            // The first line is shown as a header paragraph. With 101 lines, the remaining 100
            // fill two tables of 50 rows each.
            html.AppendLine("<p style='margin-bottom: 10px'>" + LogLines[0] + "</p>");

            // The outer loop has no increment. i advances only in the inner loop, and each pass
            // starts a new table.
            for (int i = 1; i < LogLines.Count;)
            {
                html.AppendLine( "<table style='float: left; margin-right: 40px;'>" );
                for (int j = 0; j < 50 && i < LogLines.Count; i++, j++)
                {
                    string logLine = LogLines[i];
                    // Each tab ends one cell and opens the next.
                    html.AppendLine( "<tr><td>" + logLine.Replace( "\t", "&nbsp;</td><td>" ) + "</td></tr>" );
                }
                html.AppendLine( "</table>" );
            }
            // This clears the floated tables, so that whatever follows starts below them.
            html.AppendLine("<p style='clear: both;'></p>");

            return html.ToString();
        }
    }
}
