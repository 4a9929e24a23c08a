/*
 * Window that lists all holidays in a grid and lets the user add, change or remove them. On load,
 * after the same claim check as the dialog, the rows are projected into an ObservableCollection
 * that becomes the DataContext. Add and change open HolidayWindow modally. After a confirmed
 * close, add inserts the dialog's holidayFromList into the collection, while change relies on the
 * dialog having edited the selected item in place and only flashes its row. Remove deletes through
 * this window's own context after a confirmation prompt, then drops the item from the collection.
 * Selection changes enable or disable the Change and Remove buttons.
 */
using WorkingHours.DAL;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using WorkingHours.Resources;
using WorkingHours.Services;
using WorkingHours.ViewModels;
using WorkingHours.Models;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Collections.ObjectModel;

namespace WorkingHours.Views
{
    /// <summary>
    /// Interaction logic for HolidaysWindow.xaml
    /// </summary>
    public partial class HolidaysWindow : Window
    {
        /// <summary>
        /// Logger named after this window, used by every handler.
        /// </summary>
        private readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger(nameof(HolidaysWindow)));

        /// <summary>
        /// Used only for loading and removing; each HolidayWindow dialog works through its own
        /// context.
        /// </summary>
        private WorkingHoursDBContext db = new WorkingHoursDBContext();

        /// <summary>
        /// Owns the collection shown in the grid; add and remove mutate it directly.
        /// </summary>
        private HolidaysViewModel holidays = new HolidaysViewModel();

        public HolidaysWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!UserService.Claims.Contains(UserClaimType.HolidaysRegister))
                {
                    Close();
                    log.Warn(nameof(Window_Loaded), UserService.username, null, LoggerResource.Unauthorized);
                    return;
                }

                // A fresh collection on every load, filled below.
                holidays.Holidays = new ObservableCollection<HolidayItemViewModel>();

                // Rows are ordered by Id, highest first, and materialised with ToList before being
                // added one by one. Items added later are inserted at index 0, so they also appear
                // at the top.
                foreach (var holiday in db.Holidays.Select(h => new HolidayItemViewModel()
                {
                    Id = h.Id,
                    Name = h.Name,
                    Date = h.Date
                }).OrderByDescending(h => h.Id).ToList())
                    holidays.Holidays.Add(holiday);

                // The DataContext is the collection itself, not the HolidaysViewModel wrapper.
                DataContext = holidays.Holidays;

                log.Info(nameof(Window_Loaded), UserService.username, null, LoggerResource.Success);
            }
            catch (Exception ex)
            {
                log.Error(nameof(Window_Loaded), UserService.username, null, LoggerResource.ErrorInfo, ex);
            }
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // holidayFromList is left null, which puts the dialog in add mode.
                HolidayWindow holidayWindow = new HolidayWindow()
                {
                    Title = Registers.Holiday_Tilte_Add,
                };
                log.Info(nameof(AddButton_Click), UserService.username, null, "Success: Before");

                holidayWindow.ShowDialog();
                // DialogResult is a nullable bool; both null and false mean the dialog was not
                // confirmed, so nothing is inserted.
                if (holidayWindow.DialogResult == null || !(bool)holidayWindow.DialogResult)
                {
                    log.Warn(nameof(AddButton_Click), UserService.username, $"Dialog result:{holidayWindow.DialogResult}", "Dialog result not true");
                    return;
                }

                // On a confirmed add, the dialog has replaced holidayFromList with a new item
                // carrying the saved Id.
                holidays.Holidays.Insert(0, holidayWindow.holidayFromList);
                log.Info(nameof(AddButton_Click), UserService.username, null, "Success: After");
            }
            catch (Exception ex)
            {
                log.Error(nameof(AddButton_Click), UserService.username, null, LoggerResource.ErrorInfo, ex);
            }
        }

        private void ChangeButton_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                // The selected item itself is passed as holidayFromList, so a confirmed edit
                // changes it in place and the collection needs no update here.
                if (Holidays_dg.SelectedItem is HolidayItemViewModel model)
                {
                    HolidayWindow holidayWindow = new HolidayWindow()
                    {
                        Title = Registers.Holiday_Title_Change,
                        holidayFromList = model
                    };
                    holidayWindow.ShowDialog();
                    if (holidayWindow.DialogResult == null || !(bool)holidayWindow.DialogResult)
                    {
                        log.Warn(nameof(ChangeButton_Click), UserService.username, $"Dialog result:{holidayWindow.DialogResult}", "Dialog result not true");
                        return;
                    }

                    // ContainerFromIndex returns null when no row container exists for the index,
                    // for example when the row is virtualised. In that case only a warning is
                    // logged.
                    var row = (DataGridRow)Holidays_dg.ItemContainerGenerator.ContainerFromIndex(Holidays_dg.SelectedIndex);

                    if (row != null)
                    {
                        // Clearing the selection raises SelectionChanged, which disables the
                        // Change and Remove buttons.
                        Holidays_dg.UnselectAll();
                        ColorAnimation fadeInAnimation = new ColorAnimation();
                        // The row's current colour is captured before the background is replaced.
                        // The animation has only a To value, so it runs from red back to that
                        // colour over one second.
                        fadeInAnimation.To = ((SolidColorBrush)row.Background).Color;
                        fadeInAnimation.Duration = new Duration(TimeSpan.FromSeconds(1));
                        row.Background = new SolidColorBrush(Colors.Red);
                        row.Background.BeginAnimation(SolidColorBrush.ColorProperty, fadeInAnimation);
                        row.Background.BeginAnimation(SolidColorBrush.ColorProperty, fadeInAnimation);
                        row.Background.BeginAnimation(SolidColorBrush.ColorProperty, fadeInAnimation);

                    }
                    else
                    {
                        log.Warn(nameof(ChangeButton_Click), UserService.username, $"Item id:{model.Id}", $"Employees_dg is null");
                    }


                }
                else
                {
                    log.Error(nameof(ChangeButton_Click), UserService.username, $"Selected index:{Holidays_dg.SelectedIndex}",
                        ErrorsResource.NotValidModel);
                }
            }
            catch (Exception ex)
            {
                log.Error(nameof(ChangeButton_Click), UserService.username, $"Selected index:{Holidays_dg.SelectedIndex}",
                    LoggerResource.ErrorInfo, ex);
            }
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Holidays_dg.SelectedItem is HolidayItemViewModel item)
                {
                    // Looks the holiday up by Id in this window's context. If it no longer exists,
                    // an error is logged and the grid item is kept.
                    var holiday = db.Holidays.FirstOrDefault(h => h.Id == item.Id);
                    if (holiday == null)
                    {
                        log.Error(nameof(RemoveButton_Click), UserService.username, $"Item id:{item.Id}",
                            ErrorsResource.HolidayNotExist);
                        return;
                    }

                    // The prompt text ends with the holiday's name. Show returns true only when
                    // the user confirms.
                    if (ConfirmationWindow.Show(new ConfirmationViewModel()
                    {
                        Title = Registers.Holidays_Modal_RemoveHoliday_Title,
                        Content = Registers.Holidays_Modal_RemoveHoliday_Content + holiday.Name,
                        Confirm = Registers.Holidays_Modal_RemoveHoliday_YesBtn,
                        Cancel = Registers.Holidays_Modal_RemoveHoliday_NoBtn
                    }))
                    {
                        // The database delete is saved before the item leaves the collection. If
                        // SaveChanges throws, the catch below logs the exception and the row stays
                        // in the grid.
                        db.Holidays.Remove(holiday);
                        db.SaveChanges();
                        holidays.Holidays.Remove(item);
                        log.Info(nameof(RemoveButton_Click), UserService.username, $"Item id:{item.Id}",
                            LoggerResource.Success);
                    }
                    else
                    {
                        log.Info(nameof(RemoveButton_Click), UserService.username, $"Item id:{item.Id}",
                            LoggerResource.Canceled);
                    }



                }
                else
                {
                    log.Error(nameof(RemoveButton_Click), UserService.username, $"Selected index:{Holidays_dg.SelectedIndex}",
                        ErrorsResource.NotValidModel);
                }

            }
            catch (Exception ex)
            {
                log.Error(nameof(RemoveButton_Click), UserService.username, $"Selected index:{Holidays_dg.SelectedIndex}",
                    LoggerResource.ErrorInfo, ex);
            }
        }

        private void Holidays_dg_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Change and Remove are enabled only while a HolidayItemViewModel is selected. This
            // handler also runs when the selection is cleared after a change or remove.
            if (Holidays_dg.SelectedItem is HolidayItemViewModel model)
            {
                Remove_btn.IsEnabled = true;
                Change_btn.IsEnabled = true;

                log.Info(nameof(Holidays_dg_SelectionChanged), UserService.username, $"Item id:{model.Id}",
                    LoggerResource.Selected);
            }
            else
            {
                Remove_btn.IsEnabled = false;
                Change_btn.IsEnabled = false;

                log.Info(nameof(Holidays_dg_SelectionChanged), UserService.username, $"Selected index:{Holidays_dg.SelectedIndex}",
                    LoggerResource.NotSelected);
            }
        }


    }
}
