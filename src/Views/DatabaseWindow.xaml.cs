/*
 * Lets the user choose the SQL Server connection the application uses, and also offers backup,
 * restore and clearing of event data. On load it reads the current connection string, fills the
 * server list with local instances and binds a DatabaseViewModel. IsLogged in that model is true
 * when UserService.userId is nonzero, and a logged-in user without the DatabaseSettings claim has
 * the window closed. The confirm and connection-string buttons both write a connection string to
 * AppSettings.sqlFilePath and close with a true result when shown modally. Reset empties two
 * tables on a BackgroundWorker and passes its outcome back through the resetSuccessful field.
 * Every connection string goes through HidePassword before it reaches the log.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Configuration;
using System.Windows.Interop;
using WorkingHours.ViewModels;
using WorkingHours.DAL;
using WorkingHours.Services;
using System.Data.SqlClient;
using WorkingHours.Resources;
using System.IO;

namespace WorkingHours.Views
{
    /// <summary>
    /// Interaction logic for DatabaseWindow.xaml
    /// </summary>
    public partial class DatabaseWindow : Window
    {
        private LoggerService log = new LoggerService(log4net.LogManager.GetLogger("DatabaseWindow"));
        /// <summary>
        /// Written by SqlWorker_DoWork on the worker thread and read in
        /// SqlWorker_RunWorkerCompleted, which BackgroundWorker raises only after DoWork has
        /// returned.
        /// </summary>
        private bool resetSuccessful;
        public DatabaseWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Parses the string, drops its Password key and rebuilds it. For example, "Data
        /// Source=srv;User ID=u;Password=p" becomes "Data Source=srv;User ID=u". If parsing throws,
        /// it returns an empty string, so the log calls that use it do not fail on a malformed
        /// string.
        /// </summary>
        private static string HidePassword(string connectionString)
        {
            try
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);
                builder.Remove("Password");
                return builder.ConnectionString;
            }
            catch (Exception)
            {
                return "";
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The config file is read only when AppSettings.sql is still unset, and the result
                // is stored there for other code. If the "WorkingHoursDB" entry is missing, the
                // collection indexer returns null and .ConnectionString throws, which lands in the
                // catch below.
                if (AppSettings.sql == null)
                {
                    AppSettings.sql = ((ConnectionStringsSection)ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).GetSection("connectionStrings")).ConnectionStrings["WorkingHoursDB"].ConnectionString;
                }
                // Parsed here only to prefill the server name with the current DataSource.
                SqlConnectionStringBuilder cs = new SqlConnectionStringBuilder(AppSettings.sql);

                string machineName = Environment.MachineName;
                var localInstances = SqlHelper.ListLocalSqlInstances();
                string localInstancesString = "";
                // Each item is the machine name with the instance value appended as returned by
                // SqlHelper. The same concatenations are collected for the log entry.
                foreach (var instance in localInstances)
                {
                    AllServers_cb.Items.Add(machineName + instance);
                    localInstancesString += machineName + instance;
                }

                //If user is logged then check for permission
                if (UserService.userId != 0)
                {
                    // The window is closed before any DataContext is set, so an unauthorized user
                    // never sees the bound form.
                    if (UserService.Claims.Contains(UserClaimType.DatabaseSettings)==false)
                    {
                        this.Close();
                        log.Warn("Window_Loaded", UserService.username, null, "Unauthorized");
                        return;
                    }
                    // IsLogged decides whether Confirm and Reset demand the current user's
                    // password.
                    Database_fm.DataContext = new DatabaseViewModel()
                    {
                        IsLogged = true,
                        ServerName = cs.DataSource,
                    };
                }
                else
                {
                    Database_fm.DataContext = new DatabaseViewModel()
                    {
                        IsLogged = false,
                        ServerName = cs.DataSource,
                    };
                }
                log.Info("Window_Loaded", UserService.username, "Servers:" + localInstancesString, "Success");
            }
            catch (Exception ex)
            {
                log.Error("Window_Loaded", UserService.username, "Connection string:" + HidePassword(AppSettings.sql), "", ex);
            }
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //Getting view model
                DatabaseViewModel databaseViewModel = Database_fm.DataContext as DatabaseViewModel;

                // An invalid or missing model only logs a warning. Nothing is shown to the user
                // from this method in that case.
                if (databaseViewModel != null && databaseViewModel.IsValid == true)
                {
                    //If user is logged then check for password entered
                    if (databaseViewModel.IsLogged)
                    {
                        // A wrong password shows the validation label and returns before the
                        // connection file is touched.
                        if (UserService.CheckPassword(Password_pb.Password) != PasswordCheckResult.Correct)
                        {
                            Validation_lb.Content = Settings.Database_YourPassword_Error;
                            Validation_lb.Visibility = Visibility.Visible;
                            log.Warn("ConfirmButton_Click", UserService.username, null, "Wrong password entered");
                            return;
                        }
                    }

                    //Creating new connection string
                    SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder(AppSettings.sql);
                    csb.DataSource = databaseViewModel.ServerName;
                    // The catalog is fixed regardless of what the form holds.
                    csb.InitialCatalog = "WorkingHoursDB";
                    // SQL authentication is used only when both username and password are
                    // non-empty. For example, Username "sa" with an empty Password falls to
                    // integrated security.
                    if (!string.IsNullOrEmpty(databaseViewModel.Username) && !string.IsNullOrEmpty(databaseViewModel.Password))
                    {
                        csb.IntegratedSecurity = false;
                        csb.UserID = databaseViewModel.Username;
                        csb.Password = databaseViewModel.Password;
                    }
                    else
                    {
                        csb.IntegratedSecurity = true;
                    }

                    //Overriding sql.txt file
                    if (File.Exists(AppSettings.sqlFilePath))
                    {
                        File.Delete(AppSettings.sqlFilePath);
                    }
                    using (FileStream fs = File.Create(AppSettings.sqlFilePath))
                    {
                        // GetBytes returns just the encoded text. The byte-order mark this
                        // encoding is configured for is not written, because GetPreamble is never
                        // used.
                        Byte[] info = new UTF8Encoding(true).GetBytes(csb.ConnectionString);
                        fs.Write(info, 0, info.Length);
                    }
                    
                    //Closing dialog window
                    if (ComponentDispatcher.IsThreadModal == true)
                    {
                        this.DialogResult = true;
                    }
                    log.Info("ConfirmButton_Click", UserService.username, "Connection string:" + HidePassword(csb.ConnectionString), "Success");
                    this.Close();
                }
                else
                {
                    log.Warn("ConfirmButton_Click", UserService.username, "Connection string:" + HidePassword(AppSettings.sql), "Not valid model");
                }
            }
            catch (Exception ex)
            {
                log.Error("ConfirmButton_Click", UserService.username, "Connection string:" + HidePassword(AppSettings.sql), "", ex);
            }
        }

        private void ConnectionStringButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //If user is logged then check for password entered
                if (UserService.userId != 0 && UserService.CheckPassword(Password_pb.Password) != PasswordCheckResult.Correct)
                {
                    Validation_lb.Content = Settings.Database_YourPassword_Error;
                    Validation_lb.Visibility = Visibility.Visible;
                    log.Warn("ConnectionStringButton_Click", UserService.username, null, "Wrong password entered");
                    return;
                }

                // The child window is seeded with the current string, and its connection field
                // carries back the edited result.
                SqlConnectionStringWindow sqlConnectionStringWindow = new SqlConnectionStringWindow() { connection = AppSettings.sql };
                // ShowDialog returns bool?, so both false and null count as cancel.
                if (sqlConnectionStringWindow.ShowDialog() != true)
                {
                    log.Info("ConnectionStringButton_Click", UserService.username, null, "Canceled");
                    return;
                }

                //Overriding sql.txt file
                File.WriteAllText(AppSettings.sqlFilePath, sqlConnectionStringWindow.connection);

                //Closing dialog window
                if (ComponentDispatcher.IsThreadModal == true)
                {
                    this.DialogResult = true;
                }
                log.Info("ConnectionStringButton_Click", UserService.username, "Connection string:" + HidePassword(sqlConnectionStringWindow.connection), "Success");
                this.Close();
            }
            catch (Exception ex)
            {
                log.Error("ConnectionStringButton_Click", UserService.username, "Connection string:" + HidePassword(AppSettings.sql), "", ex);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult leaves the caller's ShowDialog result not true.
            log.Info("CancelButton_Click", UserService.username, null, "Success");
            this.Close();
        }

        private void BackupButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BackupDatabaseWindow backupDatabaseWindow = new BackupDatabaseWindow();
                // The backup window's result is ignored, and this window stays open afterwards.
                backupDatabaseWindow.ShowDialog();
                log.Info("BackupButton_Click", UserService.username, "Connection string:" + HidePassword(AppSettings.sql), "Success");
            }
            catch (Exception ex)
            {
                log.Error("BackupButton_Click", UserService.username, "Connection string:" + HidePassword(AppSettings.sql), "", ex);
            }
        }

        private void RestoreButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RestoreDatabaseWindow restoreDatabaseWindow = new RestoreDatabaseWindow();
                restoreDatabaseWindow.ShowDialog();

                // After a successful restore this window also closes with a true result, so its
                // own caller sees the change.
                if (restoreDatabaseWindow.DialogResult == true)
                {
                    this.DialogResult = true;
                    this.Close();
                }

                log.Info("RestoreButton_Click", UserService.username, "Connection string:" + HidePassword(AppSettings.sql), "Success");
            }
            catch (Exception ex)
            {
                log.Error("RestoreButton_Click", UserService.username, "Connection string:" + HidePassword(AppSettings.sql), "", ex);
            }
        }

        /// <summary>
        /// Reset needs a valid model, a logged-in user, the correct password and an explicit
        /// confirmation, in that order. Then the deletion runs off the UI thread while the busy
        /// indicator is shown.
        /// </summary>
        private void ResetDatabaseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //Getting view model
                DatabaseViewModel databaseViewModel = Database_fm.DataContext as DatabaseViewModel;

                //Confirmation and password complexity check
                if (databaseViewModel != null && databaseViewModel.IsValid)
                {
                    //If user is logged then check for password entered
                    if (databaseViewModel.IsLogged)
                    {
                        if (UserService.CheckPassword(Password_pb.Password) != PasswordCheckResult.Correct)
                        {
                            Validation_lb.Content = Settings.Database_YourPassword_Error;
                            Validation_lb.Visibility = Visibility.Visible;
                            log.Warn("ResetDatabaseButton_Click", UserService.username, null, "Wrong password entered");
                            return;
                        }

                        // Any result other than true from the confirmation dialog is treated as
                        // cancel.
                        if (ConfirmationWindow.Show(new ConfirmationViewModel()
                        {
                            Title = Settings.ResetDatabase_ConfirmWindow_Title,
                            Content = Settings.ResetDatabase_ConfirmWindow_Content,
                            Confirm = Settings.ResetDatabase_ConfirmWindow_YesBtn,
                            Cancel = Settings.ResetDatabase_ConfirmWindow_NoBtn,
                        }) == true)
                        {
                            log.Info("ResetDatabaseButton_Click", UserService.username, null, "Success");
                            // A fresh worker is created per click. Its completion handler clears
                            // the busy indicator set just below.
                            BackgroundWorker sqlWorker = new BackgroundWorker();
                            sqlWorker.DoWork += SqlWorker_DoWork;
                            sqlWorker.RunWorkerCompleted += SqlWorker_RunWorkerCompleted;
                            sqlWorker.RunWorkerAsync();
                            Reset_bi.IsBusy = true;
                        }
                        else
                        {
                            log.Info("ResetDatabaseButton_Click", UserService.username, null, "Canceled");
                        }
                    }
                    else
                    {
                        // Users who are not logged in cannot reset; they only get a logged warning
                        // and no message.
                        log.Warn("ResetDatabaseButton_Click", UserService.username, null, "Not logged in");
                    }
                }
                else
                {
                    log.Warn("ResetDatabaseButton_Click", UserService.username, null, "Model is invalid");
                }
            }
            catch (Exception ex)
            {
                log.Error("ResetDatabaseButton_Click", UserService.username, "Connection string:" + HidePassword(AppSettings.sql), "", ex);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread with its own short-lived context and touches no UI. The two
        /// commands run separately, not in one transaction. If the first throws, the second never
        /// runs. If the second throws, EventWorkingSchedules is already empty. Either way
        /// resetSuccessful ends false.
        /// </summary>
        private void SqlWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                using (WorkingHoursDBContext db = new WorkingHoursDBContext())
                {
                    db.Database.ExecuteSqlCommand("TRUNCATE TABLE EventWorkingSchedules");
                    db.Database.ExecuteSqlCommand("DELETE FROM Events");
                }

                resetSuccessful = true;
                log.Info("SqlWorker_DoWork", UserService.username, null, "Success");
            }
            catch (Exception ex)
            {
                resetSuccessful = false;
                log.Error("SqlWorker_DoWork", UserService.username, "Connection string:" + HidePassword(AppSettings.sql), "", ex);
            }
        }

        /// <summary>
        /// The completion event is raised on the UI thread that called RunWorkerAsync, so the
        /// Dispatcher.Invoke below runs its delegate straight away on that thread.
        /// </summary>
        private void SqlWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                //Threading View
                this.Dispatcher.Invoke(new Action(() =>
                {
                    Reset_bi.IsBusy = false;
                    if (resetSuccessful)
                    {
                        InformationWindow.Show(new InformationViewModel()
                        {
                            Content = Settings.ResetDatabase_InfoWindow_ResetSuccessful_Content,
                            Confirm = Settings.ResetDatabase_InfoWindow_ResetSuccessful_Confirm,
                        });
                        // On success the window closes with a true result. On failure it stays
                        // open after the message, so the user can retry.
                        DialogResult = true;
                        this.Close();
                    }
                    else
                    {
                        InformationWindow.Show(new InformationViewModel()
                        {
                            Content = Settings.ResetDatabase_InfoWindow_ResetUnsuccessful_Content,
                            Confirm = Settings.ResetDatabase_InfoWindow_ResetUnsuccessful_Confirm,
                        });
                    }
                }));

                // "Success" here refers to this handler itself. The reset outcome is carried in
                // the data argument.
                log.Info("SqlWorker_RunWorkerCompleted", UserService.username, string.Format("Reset successful: {0}", resetSuccessful), "Success");
            }
            catch (Exception ex)
            {
                log.Error("SqlWorker_RunWorkerCompleted", UserService.username, string.Format("Reset successful: {0}", resetSuccessful), "", ex);
            }
        }

        private void AllServers_cb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
