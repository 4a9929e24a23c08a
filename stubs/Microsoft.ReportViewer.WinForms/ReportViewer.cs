// Stand-in for Microsoft's WinForms ReportViewer: reads no report definition; RefreshReport lists each data source's rows as text.
using System.Collections;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Microsoft.Reporting.WinForms
{
    public class ReportViewer : UserControl
    {
        private readonly TextBox rows = new TextBox
        {
            Dock = DockStyle.Fill,
            Multiline = true,
            ReadOnly = true,
            ScrollBars = ScrollBars.Both,
            WordWrap = false
        };

        public ReportViewer()
        {
            Controls.Add(rows);
        }

        public LocalReport LocalReport { get; } = new LocalReport();

        public void RefreshReport()
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine(LocalReport.ReportEmbeddedResource);
            foreach (ReportDataSource dataSource in LocalReport.DataSources)
            {
                text.AppendLine().AppendLine(dataSource.Name);
                // A DataTable value is not IEnumerable, so it lists no rows here, unlike
                // ReportViewer, which accepts DataTable data sources.
                foreach (object row in dataSource.Value as IEnumerable ?? new object[0])
                {
                    text.AppendLine(string.Join("; ", row.GetType().GetProperties().Select(p => $"{p.Name}: {p.GetValue(row)}")));
                }
            }
            rows.Text = text.ToString();
        }
    }
}
