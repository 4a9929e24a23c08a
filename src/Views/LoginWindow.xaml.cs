/*
 * Signs a user in by checking the typed username and password against the Users table and, on
 * success, filling the static UserService state that other windows read for the user's name, level
 * and claims. A SqlException opens DatabaseWindow and then closes this window. Pressing Enter in
 * the password box runs the same login path as the button.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WorkingHours.DAL;
using WorkingHours.Resources;
using WorkingHours.ViewModels;
using log4net;
using WorkingHours.Services;
using System.Data.SqlClient;

namespace WorkingHours.Views
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        private readonly LoggerService log = new LoggerService(LogManager.GetLogger("LoginWindow"));
        private WorkingHoursDBContext db = new WorkingHoursDBContext();

        public LoginWindow()
        {
            InitializeComponent();
        }

        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The model comes from the window's XAML resources, while the password is read
                // from Password_pb rather than from the model.
                var model = (LoginViewModel)this.Resources["Model"];

                if (model != null && model.IsValid)
                {
                    // Looks the user up by exact username; no match leads to the final else branch
                    // below.
                    var user = db.Users.FirstOrDefault(u => u.Username == model.Username);

                    if (user != null)
                    {
                        // An unknown username and a wrong password show the same Login_Error1
                        // message; an inactive account with the right password gets Login_Error2
                        // instead.
                        if (UserService.VerifyPassword(Password_pb.Password, user.Password))
                        {
                            if (user.Active)
                            {
                                UserService.level = user.Level;
                                UserService.userId = user.Id;
                                UserService.username = user.Username;

                                // Administrators receive every UserClaimType value; any other
                                // level gets only the claim types stored for the user, which
                                // LeaveWindow checks for LeavesRegister.
                                if (user.Level == UserLevel.Administrator)
                                {
                                    UserService.Claims = Enum.GetValues(typeof(UserClaimType)).Cast<UserClaimType>();
                                }
                                else
                                {
                                    UserService.Claims = user.Claims.Select(uc => uc.Type);
                                }

                                // DialogResult true tells the opener the login succeeded, while
                                // CloseButton_Click sets it to false.
                                DialogResult = true;
                                Close();
                                log.Info(nameof(LoginButton_Click), UserService.username, "User level:" + user.Level.ToString(), "Success");
                            }
                            else
                            {
                                Validation_lb.Content = Global.Login_Error2;
                                Validation_lb.Visibility = Visibility.Visible;
                                log.Warn(nameof(LoginButton_Click), user.Username, "Username:" + model.Username, "User not active");
                            }
                        }
                        else
                        {
                            Validation_lb.Content = Global.Login_Error1;
                            Validation_lb.Visibility = Visibility.Visible;
                            log.Warn(nameof(LoginButton_Click), user.Username, "Username:" + model.Username, "Wrong password");
                        }
                    }
                    else
                    {
                        Validation_lb.Content = Global.Login_Error1;
                        Validation_lb.Visibility = Visibility.Visible;
                        log.Error(nameof(LoginButton_Click), UserService.username, "Username:" + model.Username, "User do not exist in db", null);
                    }
                }
                else
                {
                    log.Error(nameof(LoginButton_Click), UserService.username, null, "Not valid model", null);
                }
            }
            catch (SqlException ex)
            {
                // A database error opens DatabaseWindow modally and closes this window once that
                // dialog returns, without setting DialogResult here.
                var window = new DatabaseWindow();
                window.ShowDialog();
                Close();
                log.Error(nameof(LoginButton_Click), UserService.username, "SqlException", "", ex);
            }
            catch (Exception ex)
            {
                log.Error(nameof(LoginButton_Click), UserService.username, null, "", ex);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Password_pb_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Raising the button's Click event runs LoginButton_Click, so Enter and the button
                // share one login path.
                if (e.Key == Key.Enter)
                {
                    Login_btn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    log.Info(nameof(Password_pb_KeyDown), UserService.username, null, "Success");
                }
            }
            catch (Exception ex)
            {
                log.Error(nameof(Password_pb_KeyDown), UserService.username, null, "", ex);
            }
        }
    }
}
