/*
 * Shows the working schedules in a grid and lets the user add, change or remove them, or open the
 * list of employees assigned to one. On load, the current user's claims are checked, every
 * schedule is read through this window's database context, each one gets an employee count, and
 * the resulting collection becomes the DataContext. Add and Remove update that same collection in
 * place, so the grid changes without a reload. Adding and changing go through a modal
 * WorkingScheduleWindow, and removal is refused while employees remain. Each handler logs its
 * outcome with the current username and catches exceptions, logging them instead of rethrowing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using WorkingHours.DAL;
using WorkingHours.Models;
using WorkingHours.Resources;
using WorkingHours.Services;
using WorkingHours.ViewModels;

namespace WorkingHours.Views
{
    /// <summary>
    /// Interaction logic for WorkingSchedulesWindow.xaml
    /// </summary>
    public partial class WorkingSchedulesWindow : Window
    {
        /// <summary>
        /// Logger named after this window; every call passes the handler name, the username,
        /// optional details and a status text.
        /// </summary>
        private readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger("WorkingSchedulesWindow"));
        /// <summary>
        /// One context lives as long as the window; it is used both to load the list and to find
        /// and delete the entity on removal.
        /// </summary>
        private WorkingHoursDBContext db = new WorkingHoursDBContext();
        /// <summary>
        /// Holds the collection bound to the grid; AddButton_Click inserts into it and
        /// RemoveButton_Click removes from it.
        /// </summary>
        private WorkingSchedulesViewModel workingSchedules = new WorkingSchedulesViewModel();

        public WorkingSchedulesWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only users holding the WorkingSchedulesRegister claim see the list; anyone else
                // has the window closed right away.
                if (UserService.Claims.Contains(UserClaimType.WorkingSchedulesRegister))
                {
                    workingSchedules.WorkingSchedules = new System.Collections.ObjectModel.ObservableCollection<WorkingScheduleItemViewModel>();
                    // The projection and the descending Id order run in the query, so Ids 1, 2, 3
                    // appear as 3, 2, 1. ToList loads the rows into memory before the loop issues
                    // its own per-item count calls.
                    foreach(WorkingScheduleItemViewModel item in db.WorkingSchedules.Select(ws => new WorkingScheduleItemViewModel()
                    {
                        Id = ws.Id,
                        Name = ws.Name,
                        Type = ws.Type,
                        IsDefault = ws.IsDefault,
                    }).OrderByDescending(ws => ws.Id).ToList())
                    {
                        // The employee count is fetched once per schedule, so N schedules mean N
                        // further calls to DatabaseService.
                        item.Count = DatabaseService.GetEmployeesNumberInWorkingSchedule(item.Id);
                        workingSchedules.WorkingSchedules.Add(item);
                    };
                    
                    // The grid binds to the collection itself rather than to the view model
                    // object.
                    this.DataContext = workingSchedules.WorkingSchedules;
                    log.Info(nameof(Window_Loaded), UserService.username, null, "Success");
                }
                else
                {
                    // Close is called from inside Loaded, and the warning is written after the
                    // close request.
                    this.Close();
                    log.Warn(nameof(Window_Loaded), UserService.username, null, "Unauthorized");
                }
            }
            catch (Exception ex)
            {
                // A failure while loading is only logged, and the window stays open with whatever
                // was filled so far.
                log.Error(nameof(Window_Loaded), UserService.username, null, "", ex);
            }
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WorkingScheduleWindow window = new WorkingScheduleWindow();
                window.Title = Registers.WorkingSchedule_Title_Add;
                log.Info(nameof(AddButton_Click), UserService.username, null, $"Success: Before");
                // ShowDialog blocks until the dialog closes, so DialogResult is read afterwards.
                window.ShowDialog();
                // DialogResult is a nullable bool, so both null and false take the cancel branch.
                if (window.DialogResult == true )
                {
                    // Puts the schedule the dialog exposes in workingScheduleFromList at the top
                    // of the grid.
                    workingSchedules.WorkingSchedules.Insert(0, window.workingScheduleFromList);
                    log.Info(nameof(AddButton_Click), UserService.username, $"New working schedule:{window.workingScheduleFromList.ToString()}", "Success: After");
                }
                else
                {
                    log.Warn(nameof(AddButton_Click), UserService.username, $"Dialog result:{window.DialogResult}", "Dialog result not true");
                }
            }
            catch (Exception ex)
            {
                log.Error(nameof(AddButton_Click), UserService.username, null, "", ex);
            }
        }

        private void ChangeButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Schedules_gd.SelectedItem is WorkingScheduleItemViewModel item)
                {
                    WorkingScheduleWindow window = new WorkingScheduleWindow();
                    window.Title = Registers.WorkingSchedule_Title_Change;
                    // The dialog receives the same instance that the grid shows, not a copy made
                    // here.
                    window.workingScheduleFromList = item;
                    log.Info(nameof(ChangeButton_Click), UserService.username, $"Item id:{item.Id}", "Success: Before");
                    window.ShowDialog();                    
                    if (window.DialogResult == true)
                    {
                        // ContainerFromIndex gives null when no row container exists for that
                        // index, for example a virtualized row off screen. In that case no flash
                        // happens and only a warning is logged.
                        DataGridRow dataGridRow = Schedules_gd.ItemContainerGenerator.ContainerFromIndex(Schedules_gd.SelectedIndex) as DataGridRow;
                        if (dataGridRow != null)
                        {
                            // Clearing the selection keeps the selection highlight from covering
                            // the flash.
                            Schedules_gd.UnselectAll();
                            ColorAnimation animation = new ColorAnimation();
                            // The animation target is the row's current background colour, read
                            // before the brush is replaced. The cast expects that background to be
                            // a SolidColorBrush.
                            animation.To = ((SolidColorBrush)dataGridRow.Background).Color;
                            animation.Duration = new Duration(TimeSpan.FromSeconds(1));
                            // The row is painted red with a fresh brush, and the animation then
                            // fades it back to the original colour over one second.
                            dataGridRow.Background = new SolidColorBrush(Colors.Red);
                            dataGridRow.Background.BeginAnimation(SolidColorBrush.ColorProperty, animation);
                            dataGridRow.Background.BeginAnimation(SolidColorBrush.ColorProperty, animation);
                            dataGridRow.Background.BeginAnimation(SolidColorBrush.ColorProperty, animation);
                            log.Info(nameof(ChangeButton_Click), UserService.username, $"Item id:{item.Id}", "Success: After");
                        }
                        else
                        {
                            log.Warn(nameof(ChangeButton_Click), UserService.username, $"Item id:{item.Id}", "Schedules_gd is null");
                        }
                    }
                    else
                    {
                        log.Warn(nameof(ChangeButton_Click), UserService.username, $"Dialog result:{window.DialogResult}", "Dialog result not true");
                    }
                }
                else
                {
                    // Reached when the selected item is not a WorkingScheduleItemViewModel, for
                    // example when nothing is selected.
                    log.Error(nameof(ChangeButton_Click), UserService.username, $"Selected index:{Schedules_gd.SelectedIndex}", "Not valid model");
                }
            }
            catch (Exception ex)
            {
                log.Error(nameof(ChangeButton_Click), UserService.username, $"Selected index:{Schedules_gd.SelectedIndex}", "", ex);
            }
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Schedules_gd.SelectedItem is WorkingScheduleItemViewModel item)
                {
                    // The entity is looked up by the grid item's Id in this window's context; null
                    // means the row no longer exists in the database.
                    WorkingSchedule model = db.WorkingSchedules.FirstOrDefault(ws => ws.Id == item.Id);
                    if (model != null)
                    {
                        // A count above zero blocks removal: an information dialog is shown and
                        // the handler returns without asking for confirmation.
                        if (DatabaseService.GetEmployeesNumberInWorkingSchedule(model.Id) > 0)
                        {
                            InformationWindow.Show(new InformationViewModel
                            {
                                Title = Registers.WorkingSchedules_Modal_CantRemoveWorkingSchedule_Title,
                                Content = Registers.WorkingSchedules_Modal_CantRemoveWorkingSchedule_Content,
                                Confirm = Registers.WorkingSchedules_Modal_CantRemoveWorkingSchedule_Btn
                            });
                            log.Warn(nameof(RemoveButton_Click), UserService.username, $"Item id:{item.Id}", "Employees exists in working schedule");
                            return;
                        }
                        // The confirmation text ends with the schedule name; only a true result
                        // from Show leads to deletion.
                        if (ConfirmationWindow.Show(new ConfirmationViewModel
                        {
                            Title = Registers.WorkingSchedules_Modal_RemoveWorkingSchedule_Title,
                            Content = Registers.WorkingSchedules_Modal_RemoveWorkingSchedule_Content + model.Name,
                            Confirm = Registers.WorkingSchedules_Modal_RemoveWorkingSchedule_YesBtn,
                            Cancel = Registers.WorkingSchedules_Modal_RemoveWorkingSchedule_NoBtn
                        }))
                        {
                            // The database delete and SaveChanges happen before the grid item is
                            // removed. If saving throws, the catch logs the error and the row
                            // stays in the grid.
                            db.WorkingSchedules.Remove(model);
                            db.SaveChanges();
                            workingSchedules.WorkingSchedules.Remove(item);
                            log.Info(nameof(RemoveButton_Click), UserService.username, $"Item id:{item.Id}", "Success");
                        }
                        else
                        {
                            log.Info(nameof(RemoveButton_Click), UserService.username, $"Item id:{item.Id}", "Canceled");
                        }
                    }
                    else
                    {
                        log.Error(nameof(RemoveButton_Click), UserService.username, $"Item id:{item.Id}", "Working schedule do not exist in db");
                    }
                }
                else
                {
                    log.Error(nameof(RemoveButton_Click), UserService.username, $"Selected index:{Schedules_gd.SelectedIndex}", "Not valid model");
                }
            }
            catch (Exception ex)
            {
                log.Error(nameof(RemoveButton_Click), UserService.username, $"Selected index:{Schedules_gd.SelectedIndex}", "", ex);
            }
        }

        /// <summary>
        /// Change and Remove are enabled only while a schedule item is selected, so their handlers
        /// normally start with a valid selection.
        /// </summary>
        private void Schedules_gd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Schedules_gd.SelectedItem is WorkingScheduleItemViewModel item)
            {
                Remove_btn.IsEnabled = true;
                Change_btn.IsEnabled = true;
                log.Info(nameof(Schedules_gd_SelectionChanged), UserService.username, $"Item id:{item.Id}", "Selected");
            }
            else
            {
                Remove_btn.IsEnabled = false;
                Change_btn.IsEnabled = false;
                log.Info(nameof(Schedules_gd_SelectionChanged), UserService.username, $"Selected index:{Schedules_gd.SelectedIndex}", "Not selected");
            }
        }

        /// <summary>
        /// Opens a modal list of the employees assigned to the selected schedule.
        /// </summary>
        private void Schedules_gd_DoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (Schedules_gd.SelectedItem is WorkingScheduleItemViewModel item)
                {
                    EmployeesListWindow employeesList = new EmployeesListWindow();
                    employeesList.Title = Registers.WorkingSchedules_Title_EmployeesList + item.Name;
                    // The list type and the schedule Id are set on the employees window before
                    // ShowDialog, so they are already in place when it opens.
                    employeesList.listType = EmployeesListType.WorkingSchedule;
                    employeesList.listId = item.Id;
                    employeesList.ShowDialog();
                    log.Info(nameof(Schedules_gd_DoubleClick), UserService.username, $"Item id:{item.Id}", "Success");
                }
                else
                {
                    log.Error(nameof(Schedules_gd_DoubleClick), UserService.username, $"Selected index:{Schedules_gd.SelectedIndex}", "Not a valid model");
                }
            }
            catch (Exception ex)
            {
                log.Error(nameof(Schedules_gd_DoubleClick), UserService.username, $"Selected index:{Schedules_gd.SelectedIndex}", "", ex);
            }
        }
    }
}
