/*
 * Shows a modal form that creates a new user or edits an existing one, and saves the result.
 * Window_Loaded first requires the current operator to hold the UsersRegister claim, then fills a
 * UserViewModel from the stored record (edit mode) or with blank values (add mode).
 * ConfirmButton_Click checks the entered password, then updates or inserts the user, copies the
 * saved values into userFromList and sets DialogResult to true. The caller sets userFromList
 * before ShowDialog to choose edit mode and reads it back afterwards. One database context serves
 * the whole window and is disposed when it closes.
 */
using Quartz.Util;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WorkingHours.Resources;
using WorkingHours.DAL;
using WorkingHours.ViewModels;
using WorkingHours.Models;
using WorkingHours.Services;
using System.Reflection.Emit;
using System.Windows.Threading;
using log4net.Core;
using log4net;
using LoggerService = WorkingHours.Services.LoggerService;

namespace WorkingHours.Views
{
    public partial class UserWindow : Window
    {
        private readonly LoggerService log = new LoggerService(LogManager.GetLogger("UserWindow"));

        /// <summary>
        /// Used by both Window_Loaded and ConfirmButton_Click, and disposed on Closed, so it must
        /// not be used after the window has closed.
        /// </summary>
        private WorkingHoursDBContext db = new WorkingHoursDBContext();

        /// <summary>
        /// Null, or an Id of 0, selects add mode. After a successful edit it holds the updated
        /// values; after an add it is replaced by a new item.
        /// </summary>
        public UserItemViewModel userFromList;

        public UserWindow()
        {
            InitializeComponent();
            Closed += (sender, e) => db.Dispose();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without the UsersRegister claim the window closes at once and no DataContext is
                // set.
                if (!UserService.Claims.Contains(Services.UserClaimType.UsersRegister))
                {
                    this.Close();

                    log.Warn("Window_Loaded", UserService.username, null, "Unauthorized");

                    return;
                }

                if (userFromList != null && userFromList.Id != 0)
                {
                    // Edit mode reloads the record by Id, so the form shows stored values rather
                    // than what the list item holds.
                    Models.User record = db.Users.Where(u => u.Id == userFromList.Id).FirstOrDefault();

                    if (record == null)
                    {
                        this.Close();

                        log.Error("Window_Loaded", UserService.username, $"User id:{userFromList?.Id}", "User do not exist in db", null);

                        return;
                    }

                    // Username is locked in edit mode. The claim list has one entry per
                    // UserClaimType value, selected when the record already has that claim: with
                    // three claim types and one stored claim, three entries with one ticked.
                    User_fm.DataContext = new UserViewModel
                    {
                        UsernameReadOnly = true,

                        Username = record.Username,

                        Active = record.Active,

                        Levels = Enum.GetValues(typeof(UserLevel)).Cast<UserLevel>(),
                        Level = record.Level,

                        Claims = Enum.GetValues(typeof(UserClaimType)).Cast<UserClaimType>()
                            .Select(ct => new UserClaimViewModel { Type = ct, Selected = record.Claims.Any(uc => uc.Type == ct) })
                            .ToList(),
                    };
                }
                else
                {
                    // Add mode leaves Username editable, sets no level and shows every claim type
                    // unticked.
                    User_fm.DataContext = new UserViewModel
                    {
                        UsernameReadOnly = false,

                        Levels = Enum.GetValues(typeof(UserLevel)).Cast<UserLevel>(),

                        Claims = Enum.GetValues(typeof(UserClaimType)).Cast<UserClaimType>()
                            .Select(ct => new UserClaimViewModel { Type = ct, Selected = false })
                            .ToList(),
                    };
                }

                log.Info("Window_Loaded", UserService.username, $"User id:{userFromList?.Id}", "Success");
            }
            catch (Exception ex)
            {
                // Exceptions are only logged; the window stays open with whatever DataContext was
                // set.
                log.Error("Window_Loaded", UserService.username, $"User id:{userFromList?.Id}", "", ex);
            }
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Every save requires the password box to pass UserService.CheckPassword; any
                // result other than Correct shows the error and stops before the model is read.
                if (UserService.CheckPassword(Password_pb.Password) != PasswordCheckResult.Correct)
                {
                    Validation_lb.Content = Registers.User_YourPassword_Error;

                    Validation_lb.Visibility = Visibility.Visible;

                    log.Warn("ConfirmButton_Click", UserService.username, $"User id:{userFromList?.Id}", "Wrong password");

                    return;
                }
                else
                {
                    Validation_lb.Content = "";

                    Validation_lb.Visibility = Visibility.Hidden;
                }

                // A DataContext that is not a UserViewModel throws here, and the catch below logs
                // it.
                UserViewModel model = (UserViewModel)User_fm.DataContext;

                if (model != null && model.IsValid)
                {
                    if (userFromList != null && userFromList.Id != 0)
                    {
                        // The lookup also requires the stored username to equal the model's, so a
                        // changed username counts as a missing record and closes the dialog.
                        Models.User record = db.Users.Where(u => u.Id == userFromList.Id && u.Username == model.Username).FirstOrDefault();

                        if (record == null)
                        {
                            this.Close();

                            log.Error("ConfirmButton_Click", UserService.username, $"User id:{userFromList?.Id}", "User do not exist in db", null);

                            return;
                        }

                        record.Level = (UserLevel)model.Level;
                        record.Active = model.Active;

                        // An empty password field keeps the existing hash.
                        if (!String.IsNullOrEmpty(model.Password))
                        {
                            record.Password = UserService.GenerateSaltedHash(model.Password);
                        }

                        // The stored claims are replaced by exactly the ticked entries.
                        record.Claims.Clear();
                        record.Claims = model.Claims.Where(c => c.Selected).Select(c => new Models.UserClaim { Type = c.Type }).ToList();

                        db.SaveChanges();

                        // Writes into the object the caller passed in, so a list that shows that
                        // object sees the new values.
                        userFromList.Id = record.Id;
                        userFromList.Username = record.Username;
                        userFromList.Level = record.Level;
                        userFromList.Active = record.Active;

                        // Setting DialogResult to true is what makes the caller's ShowDialog
                        // return true.
                        this.DialogResult = true;

                        this.Close();
                    }
                    else if (db.Users.Any(u => u.Username == model.Username))
                    {
                        // A taken username shows a message and keeps the dialog open for
                        // correction.
                        Validation_lb.Content = Registers.User_UsernameExists_Error;

                        Validation_lb.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // A new user always gets a salted hash of model.Password.
                        Models.User record = new Models.User
                        {
                            Username = model.Username,
                            Password = UserService.GenerateSaltedHash(model.Password),
                            Level = (UserLevel)model.Level,
                            Active = model.Active,
                            Claims = model.Claims.Where(c => c.Selected).Select(c => new Models.UserClaim { Type = c.Type }).ToList(),
                        };

                        db.Users.Add(record);
                        db.SaveChanges();
                        // Id is read after SaveChanges, when the database-assigned key is
                        // available.
                        userFromList = new UserItemViewModel { Id = record.Id, Username = record.Username, Level = record.Level, Active = record.Active };

                        this.DialogResult = true;

                        this.Close();
                    }

                    // Reached after any of the three branches, including the duplicate-username
                    // one.
                    log.Info("ConfirmButton_Click", UserService.username, $"User id:{userFromList?.Id}", "Success");
                }
                else
                {
                    // An invalid model is only logged; the form stays open.
                    log.Error("ConfirmButton_Click", UserService.username, $"User id:{userFromList?.Id}", "Not valid model", null);
                }
            }
            catch (Exception ex)
            {
                log.Error("ConfirmButton_Click", UserService.username, $"User id:{userFromList?.Id}", "", ex);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false.
            this.Close();

            log.Info("CancelButton_Click", UserService.username, null, "Success");
        }
    }
}
