/*
 * Holds a monthly subreport's title and month-year caption, and each item's employee id, full name
 * and personal number.
 */
using System;

namespace WorkingHours.ViewModels
{
  public class MonthlySubreportViewModel
  {
    public String Title { get; set; }
    public String MonthYear { get; set; }
  }

  public class MonthlySubreportItemViewModel
  {
    public Int32 EmployeeId { get; set; }
    public String EmployeeFullName { get; set; }
    public Int32 EmployeePersonalNumber { get; set; }
  }
}
