// Stand-in for Microsoft's ReportViewer subreport event types; this viewer renders no subreports, so it never raises them.
using System;
using System.Collections.Generic;

namespace Microsoft.Reporting.WinForms
{
    public delegate void SubreportProcessingEventHandler(object sender, SubreportProcessingEventArgs e);

    public class SubreportProcessingEventArgs : EventArgs
    {
        public string ReportPath { get; }

        public IList<ReportParameterInfo> Parameters { get; } = new List<ReportParameterInfo>();

        public IList<ReportDataSource> DataSources { get; } = new List<ReportDataSource>();
    }

    public class ReportParameterInfo
    {
        public string Name { get; }

        public IList<string> Values { get; } = new List<string>();
    }
}
