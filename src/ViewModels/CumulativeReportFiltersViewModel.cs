/*
 * Adds nothing to ReportFiltersViewModel; it only gives the cumulative report its own filter type.
 */
namespace WorkingHours.ViewModels
{
    public class CumulativeReportFiltersViewModel : ReportFiltersViewModel
    {
    }
}
