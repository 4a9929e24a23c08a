/*
 * Dialog for creating or editing one holiday record. The caller sets holidayFromList before
 * ShowDialog: a non-null item with a nonzero Id means edit mode, anything else means add mode. On
 * load the form Holiday_fm is bound to a detached HolidayViewModel, either copied from the
 * database row or blank. Confirm writes the model back through the window's own context. In edit
 * mode the saved values are copied into the caller's item; in add mode holidayFromList is replaced
 * by a new item carrying the database Id. Setting DialogResult to true tells the caller to read
 * it, and every handler logs exceptions instead of letting them escape.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WorkingHours.DAL;
using WorkingHours.Models;
using WorkingHours.Resources;
using WorkingHours.Services;
using WorkingHours.ViewModels;

namespace WorkingHours.Views
{
    /// <summary>
    /// Interaction logic for HolidayWindow.xaml
    /// </summary>
    public partial class HolidayWindow : Window
    {
        /// <summary>
        /// Input and output of the dialog. Read on load to choose the mode, and read again by the
        /// opening window after a confirmed close.
        /// </summary>
        public HolidayItemViewModel holidayFromList;
        private readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger(nameof(HolidayWindow)));
        /// <summary>
        /// One context per dialog, shared by load and confirm, and separate from the list window's
        /// context.
        /// </summary>
        private WorkingHoursDBContext db = new WorkingHoursDBContext();
        public HolidayWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without the HolidaysRegister claim the window closes before any database access.
                if (!UserService.Claims.Contains(UserClaimType.HolidaysRegister))
                {
                    Close();
                    log.Warn(nameof(Window_Loaded), UserService.username, null, LoggerResource.Unauthorized);
                    return;
                }

                if (holidayFromList != null && holidayFromList.Id != 0)
                {
                    // Projecting into a new HolidayViewModel keeps form edits away from any
                    // tracked entity. Nothing reaches the database until ConfirmButton_Click.
                    var holiday = db.Holidays.Where(h => h.Id == holidayFromList.Id).Select(h => new HolidayViewModel()
                    {
                        Name = h.Name,
                        Date = h.Date,

                    }).FirstOrDefault();

                    // The row may have been deleted since the list was loaded. In that case the
                    // dialog closes without a DialogResult of true, so the caller changes nothing.
                    if (holiday == null)
                    {
                        Close();
                        log.Error(nameof(Window_Loaded), UserService.username, $"Holiday id:{holidayFromList?.Id}",
                            ErrorsResource.HolidayNotExist);
                        return;
                    }
                    Holiday_fm.DataContext = holiday;

                }
                else
                {
                    // Add mode starts from an empty model.
                    Holiday_fm.DataContext = new HolidayViewModel();

                }

                log.Info(nameof(Window_Loaded), UserService.username, $"Holiday id:{holidayFromList?.Id}", LoggerResource.Success);
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, and the window stays open.
                log.Error(nameof(Window_Loaded), UserService.username, $"Holiday id:{holidayFromList?.Id}",
                    LoggerResource.ErrorInfo, ex);
            }
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the DataContext is not a valid HolidayViewModel, only an error is logged and
                // the dialog stays open, so the user can correct the input.
                if (Holiday_fm.DataContext is HolidayViewModel model && model.IsValid)
                {
                    if (holidayFromList != null && holidayFromList.Id != 0)
                    {
                        // Re-fetches the tracked entity from this context, so assigning its
                        // properties and calling SaveChanges produces an update of that row.
                        var holiday = db.Holidays.FirstOrDefault(h => h.Id == holidayFromList.Id);
                        if (holiday == null)
                        {
                            Close();
                            log.Error(nameof(ConfirmButton_Click), UserService.username, $"Holiday id:{holidayFromList?.Id}",
                                ErrorsResource.HolidayNotExist);
                            return;
                        }
                        holiday.Name = model.Name;
                        // Date is nullable on the model; .Value is reached only after the IsValid
                        // check above passed.
                        holiday.Date = model.Date.Value;

                        db.SaveChanges();

                        // This is the same instance the list window passed in and holds in its
                        // collection, so its item is updated in place without reloading.
                        holidayFromList.Id = holiday.Id;
                        holidayFromList.Name = holiday.Name;
                        holidayFromList.Date = holiday.Date;
                        this.DialogResult = true;
                        Close();
                    }
                    else
                    {
                        Holiday holidayAdd = new Holiday()
                        {
                            Name = model.Name,
                            Date = model.Date.Value,
                        };

                        db.Holidays.Add(holidayAdd);
                        // After SaveChanges, holidayAdd.Id holds the key assigned by the database,
                        // which is copied into the new list item below.
                        db.SaveChanges();

                        // A new instance is created because in add mode holidayFromList may be
                        // null. The list window inserts this object at the top of its collection.
                        holidayFromList = new HolidayItemViewModel()
                        {
                            Id = holidayAdd.Id,
                            Name = holidayAdd.Name,
                            Date = holidayAdd.Date
                        };

                        // Setting DialogResult on a modal window closes it and makes ShowDialog
                        // return true to the caller.
                        this.DialogResult = true;
                        Close();
                        log.Info(nameof(ConfirmButton_Click), UserService.username, $"Holiday id:{holidayFromList?.Id}",
                            LoggerResource.Success);


                    }


                }
                else
                {
                    log.Error(nameof(ConfirmButton_Click), UserService.username, $"Holiday id:{holidayFromList?.Id}",
                        ErrorsResource.NotValidModel);
                }


            }
            catch (Exception ex)
            {
                log.Error(nameof(ConfirmButton_Click), UserService.username, $"Holiday id:{holidayFromList?.Id}",
                    LoggerResource.ErrorInfo, ex);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult is never set to true here, so the caller treats the dialog as
            // cancelled.
            this.Close();

            log.Info(nameof(CancelButton_Click), UserService.username, $"Holiday id:{holidayFromList?.Id}",
                           LoggerResource.Success);
        }
    }
}
