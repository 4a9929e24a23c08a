/*
 * Flattens a month of per-day attendance into one wide report row. The item constructor reads 31
 * day objects in list order. For each it copies the header, the formatted entrance, exit and total
 * strings and their notice flags into numbered properties 01 to 31. It then formats the month
 * total as hours:minutes. The day objects keep nullable TimeSpans and expose them as hh:mm strings
 * that are blank when a value is missing. Data flows one way, from the day list into the row at
 * construction, so later edits to a day object do not change a row built earlier.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;

namespace WorkingHours.ViewModels
{
  /// <summary>
  /// Holds only a preformatted total time string. Its format is whatever the assigning code
  /// supplies; the item constructor below never reads or writes this class.
  /// </summary>
  public class MonthlyEmployeeSubreportViewModel
  {
    public String TotalTime { get; set; }
  }

  /// <summary>
  /// One report row with 31 day slots and a month total. Each slot NN has seven properties: a
  /// header, then entrance, exit and total strings, each followed by its notice flag. Slot NN is
  /// always filled from days[NN-1], so slot 01 comes from the first list entry whatever date that
  /// entry stands for.
  /// </summary>
  public class MonthlyEmployeeSubreportItemViewModel
  {
    /// <summary>
    /// Slot 01 opens the repeating group. Every later slot repeats the same seven-property pattern,
    /// so changing one slot's shape means repeating the change in all 31 slots and in the
    /// constructor.
    /// </summary>
    public String TableHeader01 { get; set; }
    public String Entrance01 { get; set; }
    /// <summary>
    /// Notice flags are copied unchanged from the matching day object; this class never computes,
    /// combines or resets them.
    /// </summary>
    public Boolean EntranceNotice01 { get; set; }
    public String Exit01 { get; set; }
    public Boolean ExitNotice01 { get; set; }
    /// <summary>
    /// Day total text, already formatted by the day object as hh:mm. Unlike the month Total below,
    /// it shows only the hours-of-day part.
    /// </summary>
    public String Total01 { get; set; }
    public Boolean TotalNotice01 { get; set; }
    public String TableHeader02 { get; set; }
    public String Entrance02 { get; set; }
    public Boolean EntranceNotice02 { get; set; }
    public String Exit02 { get; set; }
    public Boolean ExitNotice02 { get; set; }
    public String Total02 { get; set; }
    public Boolean TotalNotice02 { get; set; }
    public String TableHeader03 { get; set; }
    public String Entrance03 { get; set; }
    public Boolean EntranceNotice03 { get; set; }
    public String Exit03 { get; set; }
    public Boolean ExitNotice03 { get; set; }
    public String Total03 { get; set; }
    public Boolean TotalNotice03 { get; set; }
    public String TableHeader04 { get; set; }
    public String Entrance04 { get; set; }
    public Boolean EntranceNotice04 { get; set; }
    public String Exit04 { get; set; }
    public Boolean ExitNotice04 { get; set; }
    public String Total04 { get; set; }
    public Boolean TotalNotice04 { get; set; }
    public String TableHeader05 { get; set; }
    public String Entrance05 { get; set; }
    public Boolean EntranceNotice05 { get; set; }
    public String Exit05 { get; set; }
    public Boolean ExitNotice05 { get; set; }
    public String Total05 { get; set; }
    public Boolean TotalNotice05 { get; set; }
    public String TableHeader06 { get; set; }
    public String Entrance06 { get; set; }
    public Boolean EntranceNotice06 { get; set; }
    public String Exit06 { get; set; }
    public Boolean ExitNotice06 { get; set; }
    public String Total06 { get; set; }
    public Boolean TotalNotice06 { get; set; }
    public String TableHeader07 { get; set; }
    public String Entrance07 { get; set; }
    public Boolean EntranceNotice07 { get; set; }
    public String Exit07 { get; set; }
    public Boolean ExitNotice07 { get; set; }
    public String Total07 { get; set; }
    public Boolean TotalNotice07 { get; set; }
    public String TableHeader08 { get; set; }
    public String Entrance08 { get; set; }
    public Boolean EntranceNotice08 { get; set; }
    public String Exit08 { get; set; }
    public Boolean ExitNotice08 { get; set; }
    public String Total08 { get; set; }
    public Boolean TotalNotice08 { get; set; }
    public String TableHeader09 { get; set; }
    public String Entrance09 { get; set; }
    public Boolean EntranceNotice09 { get; set; }
    public String Exit09 { get; set; }
    public Boolean ExitNotice09 { get; set; }
    public String Total09 { get; set; }
    public Boolean TotalNotice09 { get; set; }
    public String TableHeader10 { get; set; }
    public String Entrance10 { get; set; }
    public Boolean EntranceNotice10 { get; set; }
    public String Exit10 { get; set; }
    public Boolean ExitNotice10 { get; set; }
    public String Total10 { get; set; }
    public Boolean TotalNotice10 { get; set; }
    public String TableHeader11 { get; set; }
    public String Entrance11 { get; set; }
    public Boolean EntranceNotice11 { get; set; }
    public String Exit11 { get; set; }
    public Boolean ExitNotice11 { get; set; }
    public String Total11 { get; set; }
    public Boolean TotalNotice11 { get; set; }
    public String TableHeader12 { get; set; }
    public String Entrance12 { get; set; }
    public Boolean EntranceNotice12 { get; set; }
    public String Exit12 { get; set; }
    public Boolean ExitNotice12 { get; set; }
    public String Total12 { get; set; }
    public Boolean TotalNotice12 { get; set; }
    public String TableHeader13 { get; set; }
    public String Entrance13 { get; set; }
    public Boolean EntranceNotice13 { get; set; }
    public String Exit13 { get; set; }
    public Boolean ExitNotice13 { get; set; }
    public String Total13 { get; set; }
    public Boolean TotalNotice13 { get; set; }
    public String TableHeader14 { get; set; }
    public String Entrance14 { get; set; }
    public Boolean EntranceNotice14 { get; set; }
    public String Exit14 { get; set; }
    public Boolean ExitNotice14 { get; set; }
    public String Total14 { get; set; }
    public Boolean TotalNotice14 { get; set; }
    public String TableHeader15 { get; set; }
    public String Entrance15 { get; set; }
    public Boolean EntranceNotice15 { get; set; }
    public String Exit15 { get; set; }
    public Boolean ExitNotice15 { get; set; }
    public String Total15 { get; set; }
    public Boolean TotalNotice15 { get; set; }
    public String TableHeader16 { get; set; }
    public String Entrance16 { get; set; }
    public Boolean EntranceNotice16 { get; set; }
    public String Exit16 { get; set; }
    public Boolean ExitNotice16 { get; set; }
    public String Total16 { get; set; }
    public Boolean TotalNotice16 { get; set; }
    public String TableHeader17 { get; set; }
    public String Entrance17 { get; set; }
    public Boolean EntranceNotice17 { get; set; }
    public String Exit17 { get; set; }
    public Boolean ExitNotice17 { get; set; }
    public String Total17 { get; set; }
    public Boolean TotalNotice17 { get; set; }
    public String TableHeader18 { get; set; }
    public String Entrance18 { get; set; }
    public Boolean EntranceNotice18 { get; set; }
    public String Exit18 { get; set; }
    public Boolean ExitNotice18 { get; set; }
    public String Total18 { get; set; }
    public Boolean TotalNotice18 { get; set; }
    public String TableHeader19 { get; set; }
    public String Entrance19 { get; set; }
    public Boolean EntranceNotice19 { get; set; }
    public String Exit19 { get; set; }
    public Boolean ExitNotice19 { get; set; }
    public String Total19 { get; set; }
    public Boolean TotalNotice19 { get; set; }
    public String TableHeader20 { get; set; }
    public String Entrance20 { get; set; }
    public Boolean EntranceNotice20 { get; set; }
    public String Exit20 { get; set; }
    public Boolean ExitNotice20 { get; set; }
    public String Total20 { get; set; }
    public Boolean TotalNotice20 { get; set; }
    public String TableHeader21 { get; set; }
    public String Entrance21 { get; set; }
    public Boolean EntranceNotice21 { get; set; }
    public String Exit21 { get; set; }
    public Boolean ExitNotice21 { get; set; }
    public String Total21 { get; set; }
    public Boolean TotalNotice21 { get; set; }
    public String TableHeader22 { get; set; }
    public String Entrance22 { get; set; }
    public Boolean EntranceNotice22 { get; set; }
    public String Exit22 { get; set; }
    public Boolean ExitNotice22 { get; set; }
    public String Total22 { get; set; }
    public Boolean TotalNotice22 { get; set; }
    public String TableHeader23 { get; set; }
    public String Entrance23 { get; set; }
    public Boolean EntranceNotice23 { get; set; }
    public String Exit23 { get; set; }
    public Boolean ExitNotice23 { get; set; }
    public String Total23 { get; set; }
    public Boolean TotalNotice23 { get; set; }
    public String TableHeader24 { get; set; }
    public String Entrance24 { get; set; }
    public Boolean EntranceNotice24 { get; set; }
    public String Exit24 { get; set; }
    public Boolean ExitNotice24 { get; set; }
    public String Total24 { get; set; }
    public Boolean TotalNotice24 { get; set; }
    public String TableHeader25 { get; set; }
    public String Entrance25 { get; set; }
    public Boolean EntranceNotice25 { get; set; }
    public String Exit25 { get; set; }
    public Boolean ExitNotice25 { get; set; }
    public String Total25 { get; set; }
    public Boolean TotalNotice25 { get; set; }
    public String TableHeader26 { get; set; }
    public String Entrance26 { get; set; }
    public Boolean EntranceNotice26 { get; set; }
    public String Exit26 { get; set; }
    public Boolean ExitNotice26 { get; set; }
    public String Total26 { get; set; }
    public Boolean TotalNotice26 { get; set; }
    public String TableHeader27 { get; set; }
    public String Entrance27 { get; set; }
    public Boolean EntranceNotice27 { get; set; }
    public String Exit27 { get; set; }
    public Boolean ExitNotice27 { get; set; }
    public String Total27 { get; set; }
    public Boolean TotalNotice27 { get; set; }
    public String TableHeader28 { get; set; }
    public String Entrance28 { get; set; }
    public Boolean EntranceNotice28 { get; set; }
    public String Exit28 { get; set; }
    public Boolean ExitNotice28 { get; set; }
    public String Total28 { get; set; }
    public Boolean TotalNotice28 { get; set; }
    public String TableHeader29 { get; set; }
    public String Entrance29 { get; set; }
    public Boolean EntranceNotice29 { get; set; }
    public String Exit29 { get; set; }
    public Boolean ExitNotice29 { get; set; }
    public String Total29 { get; set; }
    public Boolean TotalNotice29 { get; set; }
    public String TableHeader30 { get; set; }
    public String Entrance30 { get; set; }
    public Boolean EntranceNotice30 { get; set; }
    public String Exit30 { get; set; }
    public Boolean ExitNotice30 { get; set; }
    public String Total30 { get; set; }
    public Boolean TotalNotice30 { get; set; }
    /// <summary>
    /// Slot 31 is filled even in shorter months, so the caller must still supply a 31st list entry.
    /// What that entry shows, for example blank strings and false flags, is decided by the caller.
    /// </summary>
    public String TableHeader31 { get; set; }
    public String Entrance31 { get; set; }
    public Boolean EntranceNotice31 { get; set; }
    public String Exit31 { get; set; }
    public Boolean ExitNotice31 { get; set; }
    public String Total31 { get; set; }
    public Boolean TotalNotice31 { get; set; }
    /// <summary>
    /// Month total built by the constructor as whole hours, a colon, then two-digit minutes. The
    /// hours are not capped at 24, so a long month shows values such as "168:00".
    /// </summary>
    public String Total { get; set; }

    /// <summary>
    /// Requires days to hold at least 31 non-null entries in slot order; entries past the 31st are
    /// ignored. A shorter list throws ArgumentOutOfRangeException at the first missing index, and a
    /// null entry throws NullReferenceException. Either way the whole construction fails and no row
    /// is produced. The total argument is taken as given and is not summed from the days, so the
    /// two can disagree if the caller passes inconsistent values.
    /// </summary>
    public MonthlyEmployeeSubreportItemViewModel(List<MonthlyEmployeeSubreportDayViewModel> days, TimeSpan total)
    {
      // Each day's string properties are read at this moment, so the row keeps the text as it was
      // during construction. The day's nullable TimeSpan values themselves are not stored on the
      // row.
      this.TableHeader01 = days[0].TableHeader;
      this.Entrance01 = days[0].EntranceToString;
      this.EntranceNotice01 = days[0].EntranceNotice;
      this.Exit01 = days[0].ExitToString;
      this.ExitNotice01 = days[0].ExitNotice;
      this.Total01 = days[0].TotalToString;
      this.TotalNotice01 = days[0].TotalNotice;
      this.TableHeader02 = days[1].TableHeader;
      this.Entrance02 = days[1].EntranceToString;
      this.EntranceNotice02 = days[1].EntranceNotice;
      this.Exit02 = days[1].ExitToString;
      this.ExitNotice02 = days[1].ExitNotice;
      this.Total02 = days[1].TotalToString;
      this.TotalNotice02 = days[1].TotalNotice;
      this.TableHeader03 = days[2].TableHeader;
      this.Entrance03 = days[2].EntranceToString;
      this.EntranceNotice03 = days[2].EntranceNotice;
      this.Exit03 = days[2].ExitToString;
      this.ExitNotice03 = days[2].ExitNotice;
      this.Total03 = days[2].TotalToString;
      this.TotalNotice03 = days[2].TotalNotice;
      this.TableHeader04 = days[3].TableHeader;
      this.Entrance04 = days[3].EntranceToString;
      this.EntranceNotice04 = days[3].EntranceNotice;
      this.Exit04 = days[3].ExitToString;
      this.ExitNotice04 = days[3].ExitNotice;
      this.Total04 = days[3].TotalToString;
      this.TotalNotice04 = days[3].TotalNotice;
      this.TableHeader05 = days[4].TableHeader;
      this.Entrance05 = days[4].EntranceToString;
      this.EntranceNotice05 = days[4].EntranceNotice;
      this.Exit05 = days[4].ExitToString;
      this.ExitNotice05 = days[4].ExitNotice;
      this.Total05 = days[4].TotalToString;
      this.TotalNotice05 = days[4].TotalNotice;
      this.TableHeader06 = days[5].TableHeader;
      this.Entrance06 = days[5].EntranceToString;
      this.EntranceNotice06 = days[5].EntranceNotice;
      this.Exit06 = days[5].ExitToString;
      this.ExitNotice06 = days[5].ExitNotice;
      this.Total06 = days[5].TotalToString;
      this.TotalNotice06 = days[5].TotalNotice;
      this.TableHeader07 = days[6].TableHeader;
      this.Entrance07 = days[6].EntranceToString;
      this.EntranceNotice07 = days[6].EntranceNotice;
      this.Exit07 = days[6].ExitToString;
      this.ExitNotice07 = days[6].ExitNotice;
      this.Total07 = days[6].TotalToString;
      this.TotalNotice07 = days[6].TotalNotice;
      this.TableHeader08 = days[7].TableHeader;
      this.Entrance08 = days[7].EntranceToString;
      this.EntranceNotice08 = days[7].EntranceNotice;
      this.Exit08 = days[7].ExitToString;
      this.ExitNotice08 = days[7].ExitNotice;
      this.Total08 = days[7].TotalToString;
      this.TotalNotice08 = days[7].TotalNotice;
      this.TableHeader09 = days[8].TableHeader;
      this.Entrance09 = days[8].EntranceToString;
      this.EntranceNotice09 = days[8].EntranceNotice;
      this.Exit09 = days[8].ExitToString;
      this.ExitNotice09 = days[8].ExitNotice;
      this.Total09 = days[8].TotalToString;
      this.TotalNotice09 = days[8].TotalNotice;
      // The index and slot number always differ by one: days[9] feeds slot 10, and days[30] feeds
      // slot 31.
      this.TableHeader10 = days[9].TableHeader;
      this.Entrance10 = days[9].EntranceToString;
      this.EntranceNotice10 = days[9].EntranceNotice;
      this.Exit10 = days[9].ExitToString;
      this.ExitNotice10 = days[9].ExitNotice;
      this.Total10 = days[9].TotalToString;
      this.TotalNotice10 = days[9].TotalNotice;
      this.TableHeader11 = days[10].TableHeader;
      this.Entrance11 = days[10].EntranceToString;
      this.EntranceNotice11 = days[10].EntranceNotice;
      this.Exit11 = days[10].ExitToString;
      this.ExitNotice11 = days[10].ExitNotice;
      this.Total11 = days[10].TotalToString;
      this.TotalNotice11 = days[10].TotalNotice;
      this.TableHeader12 = days[11].TableHeader;
      this.Entrance12 = days[11].EntranceToString;
      this.EntranceNotice12 = days[11].EntranceNotice;
      this.Exit12 = days[11].ExitToString;
      this.ExitNotice12 = days[11].ExitNotice;
      this.Total12 = days[11].TotalToString;
      this.TotalNotice12 = days[11].TotalNotice;
      this.TableHeader13 = days[12].TableHeader;
      this.Entrance13 = days[12].EntranceToString;
      this.EntranceNotice13 = days[12].EntranceNotice;
      this.Exit13 = days[12].ExitToString;
      this.ExitNotice13 = days[12].ExitNotice;
      this.Total13 = days[12].TotalToString;
      this.TotalNotice13 = days[12].TotalNotice;
      this.TableHeader14 = days[13].TableHeader;
      this.Entrance14 = days[13].EntranceToString;
      this.EntranceNotice14 = days[13].EntranceNotice;
      this.Exit14 = days[13].ExitToString;
      this.ExitNotice14 = days[13].ExitNotice;
      this.Total14 = days[13].TotalToString;
      this.TotalNotice14 = days[13].TotalNotice;
      this.TableHeader15 = days[14].TableHeader;
      this.Entrance15 = days[14].EntranceToString;
      this.EntranceNotice15 = days[14].EntranceNotice;
      this.Exit15 = days[14].ExitToString;
      this.ExitNotice15 = days[14].ExitNotice;
      this.Total15 = days[14].TotalToString;
      this.TotalNotice15 = days[14].TotalNotice;
      this.TableHeader16 = days[15].TableHeader;
      this.Entrance16 = days[15].EntranceToString;
      this.EntranceNotice16 = days[15].EntranceNotice;
      this.Exit16 = days[15].ExitToString;
      this.ExitNotice16 = days[15].ExitNotice;
      this.Total16 = days[15].TotalToString;
      this.TotalNotice16 = days[15].TotalNotice;
      this.TableHeader17 = days[16].TableHeader;
      this.Entrance17 = days[16].EntranceToString;
      this.EntranceNotice17 = days[16].EntranceNotice;
      this.Exit17 = days[16].ExitToString;
      this.ExitNotice17 = days[16].ExitNotice;
      this.Total17 = days[16].TotalToString;
      this.TotalNotice17 = days[16].TotalNotice;
      this.TableHeader18 = days[17].TableHeader;
      this.Entrance18 = days[17].EntranceToString;
      this.EntranceNotice18 = days[17].EntranceNotice;
      this.Exit18 = days[17].ExitToString;
      this.ExitNotice18 = days[17].ExitNotice;
      this.Total18 = days[17].TotalToString;
      this.TotalNotice18 = days[17].TotalNotice;
      this.TableHeader19 = days[18].TableHeader;
      this.Entrance19 = days[18].EntranceToString;
      this.EntranceNotice19 = days[18].EntranceNotice;
      this.Exit19 = days[18].ExitToString;
      this.ExitNotice19 = days[18].ExitNotice;
      this.Total19 = days[18].TotalToString;
      this.TotalNotice19 = days[18].TotalNotice;
      this.TableHeader20 = days[19].TableHeader;
      this.Entrance20 = days[19].EntranceToString;
      this.EntranceNotice20 = days[19].EntranceNotice;
      this.Exit20 = days[19].ExitToString;
      this.ExitNotice20 = days[19].ExitNotice;
      this.Total20 = days[19].TotalToString;
      this.TotalNotice20 = days[19].TotalNotice;
      this.TableHeader21 = days[20].TableHeader;
      this.Entrance21 = days[20].EntranceToString;
      this.EntranceNotice21 = days[20].EntranceNotice;
      this.Exit21 = days[20].ExitToString;
      this.ExitNotice21 = days[20].ExitNotice;
      this.Total21 = days[20].TotalToString;
      this.TotalNotice21 = days[20].TotalNotice;
      this.TableHeader22 = days[21].TableHeader;
      this.Entrance22 = days[21].EntranceToString;
      this.EntranceNotice22 = days[21].EntranceNotice;
      this.Exit22 = days[21].ExitToString;
      this.ExitNotice22 = days[21].ExitNotice;
      this.Total22 = days[21].TotalToString;
      this.TotalNotice22 = days[21].TotalNotice;
      this.TableHeader23 = days[22].TableHeader;
      this.Entrance23 = days[22].EntranceToString;
      this.EntranceNotice23 = days[22].EntranceNotice;
      this.Exit23 = days[22].ExitToString;
      this.ExitNotice23 = days[22].ExitNotice;
      this.Total23 = days[22].TotalToString;
      this.TotalNotice23 = days[22].TotalNotice;
      this.TableHeader24 = days[23].TableHeader;
      this.Entrance24 = days[23].EntranceToString;
      this.EntranceNotice24 = days[23].EntranceNotice;
      this.Exit24 = days[23].ExitToString;
      this.ExitNotice24 = days[23].ExitNotice;
      this.Total24 = days[23].TotalToString;
      this.TotalNotice24 = days[23].TotalNotice;
      this.TableHeader25 = days[24].TableHeader;
      this.Entrance25 = days[24].EntranceToString;
      this.EntranceNotice25 = days[24].EntranceNotice;
      this.Exit25 = days[24].ExitToString;
      this.ExitNotice25 = days[24].ExitNotice;
      this.Total25 = days[24].TotalToString;
      this.TotalNotice25 = days[24].TotalNotice;
      this.TableHeader26 = days[25].TableHeader;
      this.Entrance26 = days[25].EntranceToString;
      this.EntranceNotice26 = days[25].EntranceNotice;
      this.Exit26 = days[25].ExitToString;
      this.ExitNotice26 = days[25].ExitNotice;
      this.Total26 = days[25].TotalToString;
      this.TotalNotice26 = days[25].TotalNotice;
      this.TableHeader27 = days[26].TableHeader;
      this.Entrance27 = days[26].EntranceToString;
      this.EntranceNotice27 = days[26].EntranceNotice;
      this.Exit27 = days[26].ExitToString;
      this.ExitNotice27 = days[26].ExitNotice;
      this.Total27 = days[26].TotalToString;
      this.TotalNotice27 = days[26].TotalNotice;
      this.TableHeader28 = days[27].TableHeader;
      this.Entrance28 = days[27].EntranceToString;
      this.EntranceNotice28 = days[27].EntranceNotice;
      this.Exit28 = days[27].ExitToString;
      this.ExitNotice28 = days[27].ExitNotice;
      this.Total28 = days[27].TotalToString;
      this.TotalNotice28 = days[27].TotalNotice;
      // With a 28-entry list, this is the first read past the end, so the constructor throws
      // before any later slot or Total is assigned.
      this.TableHeader29 = days[28].TableHeader;
      this.Entrance29 = days[28].EntranceToString;
      this.EntranceNotice29 = days[28].EntranceNotice;
      this.Exit29 = days[28].ExitToString;
      this.ExitNotice29 = days[28].ExitNotice;
      this.Total29 = days[28].TotalToString;
      this.TotalNotice29 = days[28].TotalNotice;
      this.TableHeader30 = days[29].TableHeader;
      this.Entrance30 = days[29].EntranceToString;
      this.EntranceNotice30 = days[29].EntranceNotice;
      this.Exit30 = days[29].ExitToString;
      this.ExitNotice30 = days[29].ExitNotice;
      this.Total30 = days[29].TotalToString;
      this.TotalNotice30 = days[29].TotalNotice;
      // The final slot reads days[30], the 31st entry; a 30-entry list fails here.
      this.TableHeader31 = days[30].TableHeader;
      this.Entrance31 = days[30].EntranceToString;
      this.EntranceNotice31 = days[30].EntranceNotice;
      this.Exit31 = days[30].ExitToString;
      this.ExitNotice31 = days[30].ExitNotice;
      this.Total31 = days[30].TotalToString;
      this.TotalNotice31 = days[30].TotalNotice;

      // Casts TotalMinutes to int first, dropping fractional minutes rather than rounding them,
      // then splits that count into hours by integer division and minutes by remainder. For
      // example, 1 day 2 hours 5 minutes is 1565 minutes, which gives 26 and 5, so the text is
      // "26:05". 59.9 minutes becomes 59 and gives "0:59". Hours get no padding, so nine and a
      // half hours is "9:30".
      this.Total = ((int)total.TotalMinutes/ 60).ToString() + ":" + ((int)total.TotalMinutes % 60).ToString("00");
    }
  }

  /// <summary>
  /// One calendar day's raw entrance, exit and total times with a header label and three notice
  /// flags. Its string properties are what the item constructor copies into a row.
  /// </summary>
  public class MonthlyEmployeeSubreportDayViewModel
  {
    public String TableHeader { get; set; }
    /// <summary>
    /// Null means no entrance time; EntranceToString then yields an empty string rather than a
    /// placeholder, and the row cell stays blank.
    /// </summary>
    public TimeSpan? Entrance { get; set; }
    public String EntranceToString
    {
      get
      {
        // The custom TimeSpan format needs the colon escaped as a literal. "hh" prints the
        // hours-of-day part only, so 1.02:30 (one day, two and a half hours) prints "02:30".
        // Seconds are dropped, not rounded: 08:30:45 prints "08:30".
        return this.Entrance.HasValue ? this.Entrance.Value.ToString(@"hh\:mm") : "";
      }
    }
    /// <summary>
    /// Set by the code that builds the day; this class only stores it and passes it through
    /// unchanged.
    /// </summary>
    public Boolean EntranceNotice { get; set; }
    public TimeSpan? Exit { get; set; }
    public String ExitToString
    {
      get
      {
        // Same formatting rule as the entrance: blank when null, otherwise hours-of-day and
        // minutes with seconds cut off.
        return this.Exit.HasValue ? this.Exit.Value.ToString(@"hh\:mm") : "";
      }
    }
    public Boolean ExitNotice { get; set; }
    /// <summary>
    /// Stored separately from Entrance and Exit; nothing here derives it from their difference, so
    /// it can hold a value while either of them is null.
    /// </summary>
    public TimeSpan? Total { get; set; }
    public String TotalToString
    {
      get
      {
        // A day total of 25 hours prints "01:00" because hh drops the day part. A day total never
        // shows more than 23 hours here.
        return this.Total.HasValue ? this.Total.Value.ToString(@"hh\:mm") : "";
      }
    }
    public Boolean TotalNotice { get; set; }

    /// <summary>
    /// Debug-style dump pairing each raw value with its formatted form. String.Format prints a null
    /// TimeSpan? as empty and a present one in the default format, for example "08:30:00". Booleans
    /// print as "True" or "False".
    /// </summary>
    public override String ToString()
    {
      var builder = new StringBuilder();

      builder.Append("TableHeader:" + this.TableHeader + ";");
      builder.Append(String.Format("Entrance:{0};", this.Entrance));
      builder.Append("EntranceToString:" + this.EntranceToString + ";");
      builder.Append(String.Format("EntranceNotice:{0};", this.EntranceNotice));
      builder.Append(String.Format("Exit:{0};", this.Exit));
      builder.Append("ExitToString:" + this.ExitToString + ";");
      builder.Append(String.Format("ExitNotice:{0};", this.ExitNotice));
      builder.Append(String.Format("Total:{0};", this.Total));
      builder.Append("TotalToString:" + this.TotalToString + ";");
      builder.Append(String.Format("TotalNotice:{0};", this.TotalNotice));

      return builder.ToString();
    }
  }
}
