/*
 * Carries the caption text for each column of an events data grid: timestamp, employee, personal
 * number, authentication, card, controller, type, notice, and changed, added or removed markers.
 */
using System;

namespace WorkingHours.ViewModels
{
  public class DataGridEventsReportHeaderViewModel
  {
    public String TableHeaderCreated { get; set; }
    public String TableHeaderEmployee { get; set; }
    public String TableHeaderPersonalNumber { get; set; }
    public String TableHeaderAuthentication { get; set; }
    public String TableHeaderCard { get; set; }
    public String TableHeaderController { get; set; }
    public String TableHeaderType { get; set; }
    public String TableHeaderNotice { get; set; }
    public String TableHeaderChanged { get; set; }
    public String TableHeaderAdded { get; set; }
    public String TableHeaderRemoved { get; set; }
  }
}
