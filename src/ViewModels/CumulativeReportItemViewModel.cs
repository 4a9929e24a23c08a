/*
 * Holds one employee's cumulative report row: a name, an integer personal number and eight time or
 * leave figures kept as preformatted strings, plus a semicolon-separated text dump of some of
 * them.
 */
using System;
using System.Linq;
using System.Text;

namespace WorkingHours.ViewModels
{
  public class CumulativeReportItemViewModel
  {
    public String Fullname { get; set; }
    public Int32 PersonalNumber { get; set; }
    public String Total { get; set; }
    public String Overtime { get; set; }
    public String HolidayTime { get; set; }
    public String SundayTime { get; set; }
    public String NightTime { get; set; }
    public String Breaks { get; set; }
    public String OfficialLeaves { get; set; }
    public String PrivateLeaves { get; set; }

    /// <summary>
    /// Writes "Key:value;" pairs for Fullname, PersonalNumber, Total, Overtime, Breaks,
    /// OfficialLeaves and PrivateLeaves. HolidayTime, SundayTime and NightTime are not written. A
    /// null string field adds nothing, so it gives an empty value such as "Total:;".
    /// </summary>
    public override String ToString()
    {
      var builder = new StringBuilder();

      builder.Append("Fullname:" + this.Fullname + ";");
      builder.Append(String.Format("PersonalNumber:{0};", this.PersonalNumber));
      builder.Append("Total:" + this.Total + ";");
      builder.Append("Overtime:" + this.Overtime + ";");
      builder.Append("Breaks:" + this.Breaks + ";");
      builder.Append("OfficialLeaves:" + this.OfficialLeaves + ";");
      builder.Append("PrivateLeaves:" + this.PrivateLeaves + ";");

      return builder.ToString();
    }
  }
}
