// Stand-in for Microsoft's ReportViewer LocalReport: holds the report name and data sources the viewer lists.
using System.Collections.Generic;

namespace Microsoft.Reporting.WinForms
{
    public class LocalReport
    {
        public string ReportEmbeddedResource { get; set; }

        public IList<ReportDataSource> DataSources { get; } = new List<ReportDataSource>();

#pragma warning disable CS0067
        public event SubreportProcessingEventHandler SubreportProcessing;
#pragma warning restore CS0067
    }
}
