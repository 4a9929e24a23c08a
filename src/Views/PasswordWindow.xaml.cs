/*
 * Lets the signed-in user change their own password. Each Change click checks the PasswordSettings
 * claim and the old password. After a confirmation dialog, it saves a salted hash of the new
 * password from PasswordViewModel to the user's database row. A successful change shuts the whole
 * application down. The window owns a database context that is disposed when the window closes.
 */
using System;
using System.Linq;
using System.Windows;
using WorkingHours.DAL;
using WorkingHours.ViewModels;
using WorkingHours.Services;
using WorkingHours.Resources;

namespace WorkingHours.Views
{
    public partial class PasswordWindow : Window
    {
        readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger("PasswordWindow"));
        WorkingHoursDBContext db = new WorkingHoursDBContext();
        public PasswordWindow()
        {
            InitializeComponent();
            Closed += (sender, e) => db.Dispose();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            log.Info(nameof(Window_Loaded), UserService.username, null, "Success");
        }

        private void ChangeButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Authorization is checked on the button click, not on load. An unauthorized user
                // therefore sees the window until pressing Change, which closes it.
                if (!UserService.Claims.Contains(UserClaimType.PasswordSettings))
                {
                    Close();
                    log.Warn(nameof(Window_Loaded), UserService.username, null, "Unauthorized");
                    return;
                }
                // The old password is verified before the model is read. A mismatch shows the
                // validation label and stops.
                if (UserService.CheckPassword(OldPassword_pb.Password) != PasswordCheckResult.Correct)
                {
                    PasswordValidation_lb.Visibility = Visibility.Visible;
                    log.Warn(nameof(ChangeButton_Click), UserService.username, null, "Wrong old password");
                    return;
                }

                // Hides the label left visible by an earlier failed attempt.
                PasswordValidation_lb.Visibility = Visibility.Hidden;
                // This is a direct cast, so a DataContext of another type throws and is caught
                // below. A null DataContext falls through to the invalid-model branch.
                PasswordViewModel pvm = (PasswordViewModel)Password_fm.DataContext;
                if (pvm != null && pvm.IsValid)
                {
                    // The row is looked up by the signed-in user's id from UserService. The query
                    // runs only after both checks above pass.
                    var user = db.Users.Where(u => u.Id == UserService.userId).FirstOrDefault();
                    if (user != null)
                    {
                        var result = ConfirmationWindow.Show(new ConfirmationViewModel
                        {
                            Title = Settings.Password_ConfirmWindow_Title,
                            Content = Settings.Password_ConfirmWindow_Content,
                            Confirm = Settings.Password_ConfirmWindow_Confirm,
                            Cancel = Settings.Password_ConfirmWindow_Cancel
                        });
                        if (result)
                        {
                            // Only the salted hash from UserService is assigned to the tracked
                            // user row, and SaveChanges then writes it.
                            user.Password = UserService.GenerateSaltedHash(pvm.NewPassword);
                            db.SaveChanges();
                            // Ends the whole application once the new hash has been saved.
                            System.Windows.Application.Current.Shutdown();
                            log.Info(nameof(ChangeButton_Click), UserService.username, null, "Success");
                        }
                        else
                        {
                            log.Info(nameof(ChangeButton_Click), UserService.username, null, "Canceled");
                        }
                    }
                    else
                    {
                        log.Warn(nameof(ChangeButton_Click), UserService.username, null, "User is null");
                    }
                }
                else
                {
                    log.Warn(nameof(ChangeButton_Click), UserService.username, null, "Model is invalid");
                }
            }
            catch (Exception ex)
            {
                log.Error(nameof(ChangeButton_Click), UserService.username, null, "", ex);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            log.Info(nameof(CancelButton_Click), UserService.username, null, "Success");
            Close();
        }
    }
}
