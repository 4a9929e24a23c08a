/*
 * Lets an authorized user view and change miscellaneous settings. Window_Loaded fills an
 * OtherSettingsViewModel from AppSettings and LoggerService.availableAreas, and
 * ConfirmButton_Click writes the edited values back. The minimum time between events and the
 * enabled logger areas go to plain text files at paths taken from AppSettings. The
 * additional-breaks flag, night-time start and end, and the old-event day count go to name/value
 * rows in the Settings table through the window's own database context. The number text boxes
 * filter typed and pasted input through IsNumber, using each box's Tag.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text;
using WorkingHours.DAL;
using WorkingHours.ViewModels;
using WorkingHours.Services;
using WorkingHours.Models;
using System.Text.RegularExpressions;
using SettingsResources = WorkingHours.Resources.Settings;

namespace WorkingHours.Views
{
    public partial class OtherSettingsWindow : Window
    {
        readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger("OtherSettingsWindow"));
        /// <summary>
        /// One context lives as long as the window. The rows fetched in ConfirmButton_Click are
        /// tracked by it, so changing their Value and calling SaveChanges updates them in place.
        /// </summary>
        WorkingHoursDBContext db = new WorkingHoursDBContext();
        public OtherSettingsWindow()
        {
            InitializeComponent();
            // Disposing only on Closed keeps the context usable across repeated Confirm clicks
            // that fail validation or throw.
            Closed += (sender, e) => db.Dispose();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Check for authorization
                if (!UserService.Claims.Contains(UserClaimType.OtherSettings))
                {
                    // The window closes before any DataContext is set, so nothing from this form
                    // can be confirmed. The warning is still logged after Close returns.
                    Close();
                    log.Warn(nameof(Window_Loaded), UserService.username, null, "Unauthorized");
                    return;
                }
                // Each field mirrors the current setting. EnableDeletingEvents is derived from
                // whether a day count exists, so a null count shows the option as off. Night time
                // is split into separate hour and minute fields, e.g. 22:30 becomes hour 22 and
                // minute 30.
                OtherSettings_fm.DataContext = new OtherSettingsViewModel()
                {
                    MinimumTimeBetweenEvents = AppSettings.minimumTimeBetweenEvents,
                    LoggerAreaCommunication = LoggerService.availableAreas.Contains(LoggerAreas.Communication),
                    LoggerAreaControllers = LoggerService.availableAreas.Contains(LoggerAreas.Controllers),
                    LoggerAreaReports = LoggerService.availableAreas.Contains(LoggerAreas.Reports),
                    LoggerAreaEvents = LoggerService.availableAreas.Contains(LoggerAreas.Events),
                    AdditionalBreaksMinusTotal = AppSettings.additionalBreaksMinusTotal,
                    NightTimeStartHour = AppSettings.nightTimeStart.Hours,
                    NightTimeStartMinute = AppSettings.nightTimeStart.Minutes,
                    NightTimeEndHour = AppSettings.nightTimeEnd.Hours,
                    NightTimeEndMinute = AppSettings.nightTimeEnd.Minutes,
                    EnableDeletingEvents = AppSettings.numberOfDaysForOldEvents != null,
                    NumberOfDaysForOldEvents = AppSettings.numberOfDaysForOldEvents                   
                };
                log.Info(nameof(Window_Loaded), UserService.username, $"Minimum seconds between events:{AppSettings.minimumTimeBetweenEvents}", "Success");
            }
            catch (Exception ex)
            {
                // Exceptions are only logged. The window stays open with whatever DataContext it
                // has, which may be none.
                log.Error(nameof(Window_Loaded), UserService.username, $"Minimum seconds between events:{AppSettings.minimumTimeBetweenEvents}", "", ex);
            }
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OtherSettingsViewModel ovm = OtherSettings_fm.DataContext as OtherSettingsViewModel;
                // A missing view model, or one whose IsValid is false, saves nothing and only
                // logs.
                if (ovm != null && ovm.IsValid)
                {
                    //MinimumTimeBetweenEvents
                    if (File.Exists(AppSettings.minumumTimeBetweenEventsFilePath))
                    {
                        // Deleting before creating leaves a fresh file that holds only the new
                        // value.
                        File.Delete(AppSettings.minumumTimeBetweenEventsFilePath);
                    }
                    using (FileStream fs = File.Create(AppSettings.minumumTimeBetweenEventsFilePath))
                    {
                        // GetBytes emits no byte-order mark even though the encoding is
                        // constructed with one enabled, so the file contains just the number's
                        // text.
                        byte[] text = new UTF8Encoding(true).GetBytes(ovm.MinimumTimeBetweenEvents.ToString());
                        fs.Write(text, 0, text.Length);
                    }

                    // Each database setting is an upsert by Name: the tracked row is updated if it
                    // exists, otherwise a new row is added. All of these changes are committed by
                    // the single SaveChanges call further down.
                    Settings abmt = db.Settings.FirstOrDefault(s => s.Name == "AdditionalBreaksMinusTotal");
                    string abmt_value = ovm.AdditionalBreaksMinusTotal.ToString();
                    if (abmt != null)
                    {
                        abmt.Value = abmt_value;
                    }
                    else
                    {
                        db.Settings.Add(new Settings { Name = "AdditionalBreaksMinusTotal", Value = abmt_value });
                    }
                    //Night time         
                    Settings nts = db.Settings.FirstOrDefault(s => s.Name == "NightTimeStart");
                    Settings nte = db.Settings.FirstOrDefault(s => s.Name == "NightTimeEnd");
                    if (nts != null)
                    {
                        // TimeSpan.ToString gives the hh:mm:ss form, so hour 22 and minute 30 are
                        // stored as "22:30:00". Seconds are always zero.
                        nts.Value = new TimeSpan((int)ovm.NightTimeStartHour, (int)ovm.NightTimeStartMinute, 0).ToString();
                    }
                    else
                    {
                        db.Settings.Add(new Settings { Name = "NightTimeStart", Value = new TimeSpan((int)ovm.NightTimeStartHour, (int)ovm.NightTimeStartMinute, 0).ToString() });
                    }

                    if (nte != null)
                    {
                        nte.Value = new TimeSpan((int)ovm.NightTimeEndHour, (int)ovm.NightTimeEndMinute, 0).ToString();
                    }
                    else
                    {
                        db.Settings.Add(new Settings { Name = "NightTimeEnd", Value = new TimeSpan((int)ovm.NightTimeEndHour, (int)ovm.NightTimeEndMinute, 0).ToString() });
                    }
                    //OldEventsSettings
                    Settings ned = db.Settings.FirstOrDefault(s => s.Name == "NumberOfDaysForOldEvents");
                    // The value stays null when deleting is disabled or no day count was entered.
                    // In that case the row is kept with a null Value rather than removed. A count
                    // such as 30 is stored as "30".
                    string ned_value = null;
                    if (ovm.EnableDeletingEvents)
                    {
                        ned_value = ovm.NumberOfDaysForOldEvents.HasValue ? ovm.NumberOfDaysForOldEvents.ToString() : null;
                    }
                    if (ned != null)
                    {
                        ned.Value = ned_value;
                    }
                    else
                    {
                        db.Settings.Add(new Settings { Name = "NumberOfDaysForOldEvents", Value = ned_value });
                    }
                    //Saving to db
                    db.SaveChanges();
                    //LoggerAreas
                    if (File.Exists(AppSettings.loggerDetailSettingsFilePath))
                    {
                        // This file is written after SaveChanges. If saving throws, it keeps its
                        // old contents while the minimum-time file already holds the new value.
                        File.Delete(AppSettings.loggerDetailSettingsFilePath);
                    }
                    using (FileStream fs = File.Create(AppSettings.loggerDetailSettingsFilePath))
                    {
                        // Four comma-separated booleans in the fixed order communication,
                        // controllers, reports, events, e.g. "True,False,False,True". Position is
                        // the only thing tying each value to its area.
                        byte[] text = new UTF8Encoding(true).GetBytes($"{ovm.LoggerAreaCommunication},{ovm.LoggerAreaControllers},{ovm.LoggerAreaReports},{ovm.LoggerAreaEvents}");
                        fs.Write(text, 0, text.Length);
                    }

                    InformationWindow.Show(new InformationViewModel()
                    {
                        Content = SettingsResources.OtherSettings_InfoWindow_ConfirmSuccessful_Content,
                        Confirm = SettingsResources.OtherSettings_InfoWindow_ConfirmSuccessful_Confirm
                    });
                    // Setting DialogResult tells the code that opened this window with ShowDialog
                    // that the settings were saved.
                    DialogResult = true;
                    Close();
                    log.Info(nameof(ConfirmButton_Click), UserService.username, $"Minimum seconds between events:{ovm.MinimumTimeBetweenEvents}", "Success");
                }
                else
                {
                    // This logs the value currently in AppSettings, not the rejected model value.
                    log.Error(nameof(ConfirmButton_Click), UserService.username, $"Minimum seconds between events:{AppSettings.minimumTimeBetweenEvents}", "Not valid model", null);
                }
            }
            catch (Exception ex)
            {
                log.Error(nameof(ConfirmButton_Click), UserService.username, $"Minimum seconds between events:{AppSettings.minimumTimeBetweenEvents}", "", ex);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
            log.Info(nameof(CancelButton_Click), UserService.username, null, "Success");
        }

        private void Number_tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox tb = sender as TextBox;
            // Builds the text as it would read after the keystroke, with any selection replaced by
            // the typed characters. For example, "12" with the caret after "1" and "5" typed
            // checks "152". Marking the event handled blocks the input. Every text box wired to
            // this handler needs a Tag.
            e.Handled = !IsNumber(tb.Text.Remove(tb.SelectionStart, tb.SelectionLength).Insert(tb.SelectionStart, e.Text), tb.Tag.ToString());
        }

        private void Number_tb_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            TextBox tb = sender as TextBox;
            // Only string clipboard data is considered. Any other data, and any string that fails
            // the same candidate-text check used for typing, cancels the paste.
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String text = (String)e.DataObject.GetData(typeof(String));
                if (!IsNumber(tb.Text.Remove(tb.SelectionStart, tb.SelectionLength).Insert(tb.SelectionStart, text), tb.Tag.ToString()))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        private static bool IsNumber(string text, string tag)
        {
            // The pattern matches any run of non-digit characters, so a text passes only if it
            // consists solely of digits. An empty text has no match.
            Regex regex = new Regex("[^0-9]+");
            // For the Number0to1000 tag the digits must also parse to an int from 0 to 1000. So
            // "1001" is rejected, "007" is accepted as 7, and an empty text fails the parse. Every
            // other tag accepts any digit string, including an empty one.
            if (tag == "Number0to1000")
            {
                return (!regex.IsMatch(text) && int.TryParse(text, out int number) && number >= 0 && number <= 1000);
            }
            else
            {
                return (!regex.IsMatch(text));
            }
        }
    }
}
