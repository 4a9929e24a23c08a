// Stand-in for Microsoft's ReportViewer ReportDataSource: a named data set of report rows.
namespace Microsoft.Reporting.WinForms
{
    public class ReportDataSource
    {
        public string Name { get; set; }

        public object Value { get; set; }
    }
}
