/*
 * Lists all users in a grid and lets an operator holding the UsersRegister claim add, change or
 * remove them. Window_Loaded fills an observable collection, newest Id first, and binds it as the
 * window's DataContext, so later edits to that collection show in the grid without reloading. Add
 * and Change open UserWindow modally: a true result inserts the returned item at the top, or
 * flashes the edited row, whose item UserWindow has already updated in place. Remove deletes the
 * record and its row after the operator confirms. The user named "admin" can be neither changed
 * nor removed, and the Change and Remove buttons are enabled only while a row is selected.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using WorkingHours.DAL;
using WorkingHours.Models;
using WorkingHours.Services;
using WorkingHours.ViewModels;
using LoggerService = WorkingHours.Services.LoggerService;

namespace WorkingHours.Views
{
    public partial class UsersWindow : Window
    {
        private readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger("UsersWindow"));

        /// <summary>
        /// Serves the lookups in Change and Remove and the delete; each UserWindow uses its own
        /// context for its saves.
        /// </summary>
        private WorkingHoursDBContext db = new WorkingHoursDBContext();

        /// <summary>
        /// Holds the collection shown in the grid; Add and Remove edit it directly so the grid
        /// stays in step with the database.
        /// </summary>
        private UsersViewModel users = new UsersViewModel();

        public UsersWindow()
        {
            InitializeComponent();
            Closed += (sender, e) => db.Dispose();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without the UsersRegister claim the window closes before anything is loaded.
                if (!UserService.Claims.Contains(Services.UserClaimType.UsersRegister))
                {
                    this.Close();

                    log.Warn("Window_Loaded", UserService.username, null, "Unauthorized");

                    return;
                }

                users.Users = new ObservableCollection<UserItemViewModel>();

                // The projection runs in the query, and ordering by descending Id puts the newest
                // first (Ids 1, 2, 3 show as 3, 2, 1).
                foreach (UserItemViewModel user in db.Users.Select(u => new UserItemViewModel { Id = u.Id, Username = u.Username, Level = u.Level, Active = u.Active }).OrderByDescending(u => u.Id).ToList())
                {
                    users.Users.Add(user);
                }

                // The DataContext is the collection itself, not the UsersViewModel.
                DataContext = users.Users;

                log.Info("Window_Loaded", UserService.username, null, "Success");
            }
            catch (Exception ex)
            {
                log.Error("Window_Loaded", UserService.username, null, "", ex);
            }
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // No userFromList is set, so UserWindow opens in add mode.
                UserWindow userWin = new UserWindow();

                userWin.Title = WorkingHours.Resources.Registers.User_Title_Add;

                log.Info("AddButton_Click", UserService.username, null, "Success: Before");

                userWin.ShowDialog();

                // DialogResult is a nullable bool; only an explicit true counts as saved.
                if (userWin.DialogResult != null && (bool)userWin.DialogResult)
                {
                    // Inserting at index 0 keeps the newest-first order from Window_Loaded.
                    users.Users.Insert(0, userWin.userFromList);

                    log.Info("AddButton_Click", UserService.username, "New user:" + userWin.userFromList.ToString(), "Success: After");
                }
                else
                {
                    log.Warn("AddButton_Click", UserService.username, "Dialog result:" + userWin.DialogResult, "Dialog result not true");
                }
            }
            catch (Exception ex)
            {
                log.Error("AddButton_Click", UserService.username, null, "", ex);
            }
        }

        private void ChangeButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The pattern match fails when nothing is selected.
                if (Users_gd.SelectedItem is UserItemViewModel user)
                {
                    // Both Id and Username must match, so a row whose username no longer matches
                    // the database is treated as missing.
                    Models.User record = db.Users.Where(u => u.Id == user.Id && u.Username == user.Username).FirstOrDefault();

                    if (record != null)
                    {
                        // The record named "admin" is protected: only an information dialog is
                        // shown.
                        if (record.Username == "admin")
                        {
                            InformationWindow.Show(
                                new InformationViewModel
                                {
                                    Title = WorkingHours.Resources.Registers.Users_Modal_ChangeAdminUser_Title,
                                    Content = WorkingHours.Resources.Registers.Users_Modal_ChangeAdminUser_Content,
                                    Confirm = WorkingHours.Resources.Registers.Users_Modal_ChangeAdminUser_Btn,
                                });

                            log.Warn("ChangeButton_Click", UserService.username, $"Item id:{user.Id}", "Admin user cannot be changed");
                        }
                        else
                        {
                            UserWindow userWin = new UserWindow();

                            userWin.Title = WorkingHours.Resources.Registers.User_Title_Change;

                            // Passes the grid's own item, so UserWindow writes the saved values
                            // straight into the displayed row's data.
                            userWin.userFromList = user;

                            log.Info("ChangeButton_Click", UserService.username, $"Item id:{user.Id}", "Success: Before");

                            userWin.ShowDialog();

                            if (userWin.DialogResult != null && (bool)userWin.DialogResult)
                            {
                                // ContainerFromIndex returns null when the selected row has no
                                // generated container, for example when it is scrolled out of
                                // view; the flash is then skipped and a warning logged.
                                DataGridRow row = Users_gd.ItemContainerGenerator.ContainerFromIndex(Users_gd.SelectedIndex) as DataGridRow;

                                if (row != null)
                                {
                                    // Clearing the selection raises Users_gd_SelectionChanged,
                                    // which disables Change and Remove.
                                    Users_gd.UnselectAll();

                                    // Animates from red back to the row's current background
                                    // colour over one second; a background that is not a
                                    // SolidColorBrush throws here, and the outer catch logs it.
                                    ColorAnimation animation = new ColorAnimation();
                                    animation.To = (row.Background as SolidColorBrush).Color;
                                    animation.Duration = TimeSpan.FromSeconds(1);

                                    // The row is set to red first so the animation has a colour to
                                    // fade from.
                                    row.Background = new SolidColorBrush(Colors.Red);
                                    row.Background.BeginAnimation(SolidColorBrush.ColorProperty, animation);
                                    row.Background.BeginAnimation(SolidColorBrush.ColorProperty, animation);
                                    row.Background.BeginAnimation(SolidColorBrush.ColorProperty, animation);

                                    log.Info("ChangeButton_Click", UserService.username, $"Item id:{user.Id}", "Success: After");
                                }
                                else
                                    log.Warn("ChangeButton_Click", UserService.username, $"Item id:{user.Id}", "Users_gd is null");
                            }
                            else
                            {
                                log.Warn("ChangeButton_Click", UserService.username, "Dialog result:" + userWin.DialogResult, "Dialog result not true");
                            }
                        }
                    }
                    else
                    {
                        log.Error("ChangeButton_Click", UserService.username, $"Item id:{user.Id}", "User do not exist in db", null);
                    }
                }
                else
                {
                    log.Error("ChangeButton_Click", UserService.username, $"Selected index:{Users_gd.SelectedIndex}", "Not valid model", null);
                }
            }
            catch (Exception ex)
            {
                log.Error("ChangeButton_Click", UserService.username, $"Selected index:{Users_gd.SelectedIndex}", "", ex);
            }
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Users_gd.SelectedItem is UserItemViewModel user)
                {
                    Models.User record = db.Users.Where(u => u.Id == user.Id && u.Username == user.Username).FirstOrDefault();

                    if (record != null)
                    {
                        if (record.Username == "admin")
                        {
                            InformationWindow.Show(
                                new InformationViewModel
                                {
                                    Title = WorkingHours.Resources.Registers.Users_Modal_RemoveAdminUser_Title,
                                    Content = WorkingHours.Resources.Registers.Users_Modal_RemoveAdminUser_Content,
                                    Confirm = WorkingHours.Resources.Registers.Users_Modal_RemoveAdminUser_Btn,
                                });

                            log.Warn("RemoveButton_Click", UserService.username, $"Item id:{user.Id}", "Admin user cannot be removed");
                        }
                        else if (ConfirmationWindow.Show(
                            new ConfirmationViewModel
                            {
                                Title = WorkingHours.Resources.Registers.Users_Modal_RemoveUser_Title,
                                Content = $"{WorkingHours.Resources.Registers.Users_Modal_RemoveUser_Content}{record.Username}",
                                Confirm = WorkingHours.Resources.Registers.Users_Modal_RemoveUser_YesBtn,
                                Cancel = WorkingHours.Resources.Registers.Users_Modal_RemoveUser_NoBtn,
                            }))
                        {
                            // Reached only when the operator confirms the dialog.
                            db.Users.Remove(record);
                            db.SaveChanges();

                            // The row is removed only after SaveChanges succeeds; if the save
                            // throws, the grid keeps it.
                            users.Users.Remove(user);

                            log.Info("RemoveButton_Click", UserService.username, $"Item id:{user.Id}", "Success");
                        }
                        else
                        {
                            log.Info("RemoveButton_Click", UserService.username, $"Item id:{user.Id}", "Canceled");
                        }
                    }
                    else
                    {
                        log.Error("RemoveButton_Click", UserService.username, $"Item id:{user.Id}", "User do not exist in db", null);
                    }
                }
                else
                {
                    log.Error("RemoveButton_Click", UserService.username, $"Selected index:{Users_gd.SelectedIndex}", "Not valid model", null);
                }
            }
            catch (Exception ex)
            {
                log.Error("RemoveButton_Click", UserService.username, $"Selected index:{Users_gd.SelectedIndex}", "", ex);
            }
        }

        private void Users_gd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The as-cast gives null when nothing is selected.
            UserItemViewModel user = Users_gd.SelectedItem as UserItemViewModel;

            if (user != null)
            {
                // Change and Remove act on SelectedItem, so they are enabled only while a user row
                // is selected.
                Remove_btn.IsEnabled = true;
                Change_btn.IsEnabled = true;

                log.Info("Users_gd_SelectionChanged", UserService.username, $"Item id:{user.Id}", "Selected");
            }
            else
            {
                Remove_btn.IsEnabled = false;
                Change_btn.IsEnabled = false;

                log.Info("Users_gd_SelectionChanged", UserService.username, $"Selected index:{Users_gd.SelectedIndex}", "Not selected");
            }
        }
    }
}
