/*
 * Holds the column captions of a monthly report table, and the From and To dates of one monthly
 * report item.
 */
using System;

namespace WorkingHours.ViewModels
{
  public class MonthlyReportViewModel
  {
    public String TableHeaderInfo { get; set; }
    public String TableHeaderEntrance { get; set; }
    public String TableHeaderExit { get; set; }
    public String TableHeaderDayTotal { get; set; }
    public String TableHeaderTotal { get; set; }
  }

  public class MonthlyReportItemViewModel
  {
    public DateTime From { get; set; }
    public DateTime To { get; set; }
  }
}
