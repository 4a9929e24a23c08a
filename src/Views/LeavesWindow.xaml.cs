/*
 * Lists all stored leaves, highest Id first, for users with the LeavesRegister claim. Users can
 * add leaves through LeaveWindow or delete the selected one after confirmation. One database
 * context lives as long as the window and serves both loading and removal. The leaves collection,
 * bound as data context, keeps the grid in step with each change, and the remove button is enabled
 * only while a row is selected.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WorkingHours.DAL;
using WorkingHours.Resources;
using WorkingHours.Services;
using WorkingHours.ViewModels;

namespace WorkingHours.Views
{
    /// <summary>
    /// Interaction logic for LeavesWindow.xaml
    /// </summary>
    public partial class LeavesWindow : Window
    {
        private readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger(nameof(LeavesWindow)));

        /// <summary>
        /// Kept for the window's lifetime, so the entity RemoveButton_Click looks up is tracked by
        /// the same context whose SaveChanges deletes it.
        /// </summary>
        private WorkingHoursDBContext db = new WorkingHoursDBContext();

        private ObservableCollection<LeavesItemViewModel> leaves = new ObservableCollection<LeavesItemViewModel>();

        public LeavesWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!UserService.Claims.Contains(UserClaimType.LeavesRegister))
                {
                    Close();
                    log.Warn(nameof(Window_Loaded), UserService.username, null, LoggerResource.Unauthorized);
                    return;
                }

                // The projection runs in the query, so only these values are read, with Employee
                // built as name and surname joined by a space. OrderByDescending puts the highest
                // Id first, and ToList ends the query before the rows are added one by one.
                foreach (var leave in db.Leaves.Select(l => new LeavesItemViewModel()
                {
                    Id = l.Id,
                    Employee = l.Employee.Name + " " + l.Employee.Surname,
                    PersonalNumber = l.Employee.PersonalNumber,
                    From = l.From,
                    To = l.To,
                    TotalWorkingDays = l.TotalWorkingDays,
                    TotalDays = l.TotalDays,
                    TotalHours = l.TotalHours,
                    Type = l.Type
                }).OrderByDescending(l => l.Id).ToList())
                    leaves.Add(leave);

                DataContext = leaves;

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
                LeaveWindow leaveWindow = new LeaveWindow();
                log.Info(nameof(AddButton_Click), UserService.username, null, "Success: Before");

                leaveWindow.ShowDialog();
                // A null result and a false result both end here with nothing added.
                if (leaveWindow.DialogResult == null || !(bool)leaveWindow.DialogResult)
                {
                    log.Warn(nameof(AddButton_Click), UserService.username, $"Dialog result:{leaveWindow.DialogResult}", "Dialog result not true");
                    return;
                }

                // Each new leave is inserted at the top, so a list [A, B] ends up shown as B, A
                // above the older rows.
                foreach (var leave in leaveWindow.leavesFromList)
                    leaves.Insert(0, leave);
                log.Info(nameof(AddButton_Click), UserService.username, $"Count:{leaveWindow.leavesFromList.Count}", "Success: After");
            }
            catch (Exception ex)
            {
                log.Error(nameof(AddButton_Click), UserService.username, null, LoggerResource.ErrorInfo, ex);
            }
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Leaves_dg.SelectedItem is LeavesItemViewModel item)
                {
                    // The row is looked up again by Id; if it is gone from the database, the error
                    // is logged and the grid keeps the row.
                    var leave = db.Leaves.FirstOrDefault(l => l.Id == item.Id);
                    if (leave == null)
                    {
                        log.Error(nameof(RemoveButton_Click), UserService.username, $"Item id:{item.Id}",
                            ErrorsResource.LeaveNotExist);
                        return;
                    }

                    // Content appends the employee's full name to the resource text; answering no
                    // changes nothing but the log.
                    if (ConfirmationWindow.Show(new ConfirmationViewModel()
                    {
                        Title = Registers.Leaves_Modal_RemoveLeave_Title,
                        Content = Registers.Leaves_Modal_RemoveLeave_Content + item.Employee,
                        Confirm = Registers.Leaves_Modal_RemoveLeave_YesBtn,
                        Cancel = Registers.Leaves_Modal_RemoveLeave_NoBtn
                    }))
                    {
                        // The grid row is removed only after SaveChanges succeeds; if saving
                        // throws, the catch logs it and the row stays.
                        db.Leaves.Remove(leave);
                        db.SaveChanges();
                        leaves.Remove(item);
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
                    // Reached when nothing, or an item that is not a leave row, is selected.
                    log.Error(nameof(RemoveButton_Click), UserService.username, $"Selected index:{Leaves_dg.SelectedIndex}",
                        ErrorsResource.NotValidModel);
                }
            }
            catch (Exception ex)
            {
                log.Error(nameof(RemoveButton_Click), UserService.username, $"Selected index:{Leaves_dg.SelectedIndex}",
                    LoggerResource.ErrorInfo, ex);
            }
        }

        /// <summary>
        /// Keeps Remove enabled only while a leave row is selected, so RemoveButton_Click is
        /// normally reached with a selection.
        /// </summary>
        private void Leaves_dg_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Leaves_dg.SelectedItem is LeavesItemViewModel model)
            {
                Remove_btn.IsEnabled = true;

                log.Info(nameof(Leaves_dg_SelectionChanged), UserService.username, $"Item id:{model.Id}",
                    LoggerResource.Selected);
            }
            else
            {
                Remove_btn.IsEnabled = false;

                log.Info(nameof(Leaves_dg_SelectionChanged), UserService.username, $"Selected index:{Leaves_dg.SelectedIndex}",
                    LoggerResource.NotSelected);
            }
        }
    }
}
