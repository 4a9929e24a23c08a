/*
 * Checks the text that report item view models build from their sources. The monthly employee
 * subreport gets day-by-day columns and a month total, and the data grid reports get yes or no
 * text for each flag.
 */
using System;
using System.Linq;
using WorkingHours.ViewModels;
using Xunit;
using R = WorkingHours.Resources.Reports;

namespace WorkingHours.Tests
{
    public class ReportViewModelsTests
    {
        [Fact]
        public void MonthlyEmployeeSubreportItem_ShowsEachDayAndTheMonthInHours()
        {
            // The 31 day models are numbered 1 to 31. The last day has only an exit, which shows
            // that unset times become empty strings.
            var days = Enumerable.Range(1, 31).Select(d => new MonthlyEmployeeSubreportDayViewModel { TableHeader = d.ToString() }).ToList();
            days[0].Entrance = new TimeSpan(7, 30, 0);
            days[0].EntranceNotice = true;
            days[0].Exit = new TimeSpan(15, 45, 0);
            days[0].Total = new TimeSpan(8, 15, 0);
            days[0].TotalNotice = true;
            days[30].Exit = new TimeSpan(16, 5, 0);

            // The total of 7 days, 2 hours and 5 minutes is shown in whole hours, 7 × 24 + 2 =
            // 170, which gives "170:05".
            var item = new MonthlyEmployeeSubreportItemViewModel(days, new TimeSpan(7, 2, 5, 0));

            Assert.Equal(("1", "07:30", true, "15:45", false, "08:15", true), (item.TableHeader01, item.Entrance01, item.EntranceNotice01, item.Exit01, item.ExitNotice01, item.Total01, item.TotalNotice01));
            Assert.Equal(("31", "", "16:05", ""), (item.TableHeader31, item.Entrance31, item.Exit31, item.Total31));
            Assert.Equal("170:05", item.Total);
        }

        [Fact]
        public void DataGridEventsReportItem_ShowsTheCardAndTheFlagsAsText()
        {
            // Card parts 12 and 345 are joined with a colon. Added is left false and comes out as
            // the No text.
            var item = new DataGridEventsReportItemViewModel(new EventViewModel { Type = Services.EventType.RegularEntrance, Card1Part = 12, Card2Part = 345, Changed = true, Removed = true });

            Assert.Equal("12:345", item.Card);
            Assert.Equal((R.DataGridEvents_Changed_Yes, R.DataGridEvents_Added_No, R.DataGridEvents_Removed_Yes), (item.Changed, item.Added, item.Removed));
        }

        [Fact]
        public void DataGridEmployeesReportItem_ShowsTheFlagsAsText()
        {
            var item = new DataGridEmployeesReportItemViewModel(new EmployeesItemViewModel { UsePin = true, Employed = true });

            // The employee grid reuses the events grid's Changed yes and no texts for all four
            // flags. The unset UseFingerprint and Active show No.
            Assert.Equal((R.DataGridEvents_Changed_Yes, R.DataGridEvents_Changed_No, R.DataGridEvents_Changed_No, R.DataGridEvents_Changed_Yes), (item.UsePin, item.UseFingerprint, item.Active, item.Employed));
        }
    }
}
