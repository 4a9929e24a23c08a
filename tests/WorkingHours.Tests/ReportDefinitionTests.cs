/*
 * Loads each .rdlc report definition embedded in the test assembly and checks it against what the
 * code relies on. It checks the dataset names and their order, the leading parameters, a prompt on
 * every parameter, and the subreports the report names. It also checks that each subreport call
 * passes exactly the parameters the called report declares.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace WorkingHours.Tests
{
    public class ReportDefinitionTests
    {
        /// <summary>
        /// Every element lookup below prefixes its name with this namespace, so elements outside
        /// the namespace are not found.
        /// </summary>
        private static readonly XNamespace rdl = "http://schemas.microsoft.com/sqlserver/reporting/2008/01/reportdefinition";

        private static XDocument Load(string name)
        {
            // A wrong report name gives a null stream, which fails the assertion here rather than
            // inside XDocument.Load.
            using (Stream stream = typeof(ReportDefinitionTests).Assembly.GetManifestResourceStream($"WorkingHours.Reports.{name}.rdlc"))
            {
                Assert.NotNull(stream);
                return XDocument.Load(stream);
            }
        }

        private static string[] Names(XContainer container, string element)
        {
            // Returns the Name attribute of every matching descendant at any depth, in document
            // order.
            return container.Descendants(rdl + element).Select(e => (string)e.Attribute("Name")).ToArray();
        }

        /// <summary>
        /// Datasets by the names the windows add, the leading parameters the SubreportProcessing handlers read
        /// and the employee's id, every parameter with a prompt, the subreports by the names the handlers switch on,
        /// each passed the parameters it declares, EmployeeId the employee's id.
        /// </summary>
        [Theory]
        [InlineData("DailyReport", "DailyReportDataset,DailyReportItemDataset", "", "")]
        [InlineData("CurrentReport", "CurrentReportDataset,CurrentReportItemDataset", "", "")]
        [InlineData("CumulativeReport", "CumulativeReportDataset", "", "CumulativeSubreport")]
        [InlineData("CumulativeSubreport", "CumulativeSubreportItemDataset", "", "")]
        [InlineData("GeneralReport", "GeneralReportDataset,GeneralReportItemDataset", "", "GeneralSubreport")]
        [InlineData("GeneralSubreport", "GeneralSubreportDataset,GeneralSubreportItemDataset", "EmployeeId", "BreakSubreport,OfficialLeaveSubreport,PrivateLeaveSubreport")]
        [InlineData("BreakSubreport", "BreakSubreportDataset,BreakSubreportItemDataset", "Index,EmployeeId", "")]
        [InlineData("OfficialLeaveSubreport", "OfficialLeaveSubreportDataset,OfficialLeaveSubreportItemDataset", "Index,EmployeeId", "")]
        [InlineData("PrivateLeaveSubreport", "PrivateLeaveSubreportDataset,PrivateLeaveSubreportItemDataset", "Index,EmployeeId", "")]
        [InlineData("MonthlyReport", "MonthlyReportDataset,MonthlyReportItemDataset", "", "MonthlySubreport")]
        [InlineData("MonthlySubreport", "MonthlySubreportDataset,MonthlySubreportItemDataset", "From,To", "MonthlyEmployeeSubreport")]
        [InlineData("MonthlyEmployeeSubreport", "MonthlyEmployeeSubreportDataset", "EmployeeId,From,To", "")]
        [InlineData("DataGridEventsReport", "DataGridEventsReportDataset,DataGridEventsReportItemDataset", "", "")]
        [InlineData("DataGridEmployeesReport", "DataGridEmployeesReportHeadersDataset,DataGridEmployeesReportItemDataset", "", "")]
        public void ReportDeclaresWhatTheCodeUses(string name, string dataSets, string parameters, string subreports)
        {
            XDocument report = Load(name);
            // RemoveEmptyEntries turns an empty string into no names. Rows with "" then check no
            // leading parameters, because Take(0) compares two empty sequences.
            string[] expectedParameters = parameters.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            Assert.Equal(dataSets.Split(','), Names(report, "DataSet"));
            // Only the first names must match, in order, so a report may declare more parameters
            // after them.
            Assert.Equal(expectedParameters, Names(report, "ReportParameter").Take(expectedParameters.Length));
            Assert.All(report.Descendants(rdl + "ReportParameter"), p => Assert.NotNull(p.Element(rdl + "Prompt")));
            // The ReportName values are joined in document order and must equal the list, so ""
            // means the report contains no subreport.
            Assert.Equal(subreports, string.Join(",", report.Descendants(rdl + "ReportName").Select(e => e.Value)));
            foreach (XElement subreport in report.Descendants(rdl + "Subreport"))
            {
                // Loads the called report and requires its declared parameter names, in order, to
                // equal the names this Subreport element passes.
                Assert.Equal(Names(Load(subreport.Element(rdl + "ReportName").Value), "ReportParameter"), Names(subreport, "Parameter"));
                Assert.All(subreport.Descendants(rdl + "Parameter").Where(p => (string)p.Attribute("Name") == "EmployeeId"), p => Assert.EndsWith("!EmployeeId.Value", p.Element(rdl + "Value").Value));
            }
        }
    }
}
