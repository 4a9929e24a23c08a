/*
 * Restores the application's database from a .bak file chosen by a user who holds the
 * DatabaseSettings claim. Window_Loaded fills the server and database names from the AppSettings
 * connection string, and LocationButton_Click picks the file. ConfirmButton_Click rechecks the
 * user's password before starting a BackgroundWorker. SqlWorker_DoWork clears the connection pool
 * and calls BackupRestore.RestoreDatabase off the UI thread, recording the outcome in
 * restoreSuccessful. SqlWorker_RunWorkerCompleted then reports that outcome and closes the window
 * on success. ConnectionStringForLog supplies a password-masked connection string for every log
 * entry here.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using WorkingHours.Services;
using WorkingHours.ViewModels;
using Settings = WorkingHours.Resources.Settings;

namespace WorkingHours.Views
{
    public partial class RestoreDatabaseWindow : Window
    {
        readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger("RestoreDatabaseWindow"));
        /// <summary>
        /// Set by SqlWorker_DoWork and read by SqlWorker_RunWorkerCompleted. It carries the outcome
        /// because DoWork catches every exception, so the completed event receives no error of its
        /// own.
        /// </summary>
        bool restoreSuccessful;
        public RestoreDatabaseWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without the claim the window closes at once and never gets a DataContext.
                if (!UserService.Claims.Contains(UserClaimType.DatabaseSettings))
                {
                    Close();
                    log.Warn(nameof(Window_Loaded), UserService.username, null, "Unauthorized");
                    return;
                }
                // DataSource and InitialCatalog become the prefilled server and database names. A
                // malformed connection string throws here and is logged below with the masked
                // form.
                SqlConnectionStringBuilder sqlConnectionStringBuilder = new SqlConnectionStringBuilder
                {
                    ConnectionString = AppSettings.sql
                };
                RestoreDatabase_fm.DataContext = new RestoreDatabaseViewModel()
                {
                    ServerName = sqlConnectionStringBuilder.DataSource,
                    DatabaseName = sqlConnectionStringBuilder.InitialCatalog
                };
                log.Info(nameof(Window_Loaded), UserService.username, "Server:" + sqlConnectionStringBuilder.DataSource + ";Database:" + sqlConnectionStringBuilder.InitialCatalog, "Success");
            }
            catch (Exception ex)
            {
                log.Error(nameof(Window_Loaded), UserService.username, "Connection string:" + ConnectionStringForLog(), "", ex);
            }
        }

        private void LocationButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Restricts the dialog to .bak files. The chosen path is written to the text box,
                // not set on the view model here.
                OpenFileDialog openFile = new OpenFileDialog
                {
                    DefaultExt = ".bak",
                    Filter = "backup files (*.bak)|*.bak"
                };
                if (openFile.ShowDialog() == true)
                {
                    FileLocation_tb.Text = openFile.FileName;
                    log.Info(nameof(LocationButton_Click), UserService.username, "Filename: " + openFile.FileName, "Success");
                }
                else
                {
                    // A cancelled dialog keeps any earlier path and is only logged.
                    log.Warn(nameof(LocationButton_Click), UserService.username, "Connection string:" + ConnectionStringForLog(), "Dialog result is false");
                }
            }
            catch (Exception ex)
            {
                log.Error(nameof(LocationButton_Click), UserService.username, "Connection string:" + ConnectionStringForLog(), "", ex);
            }
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RestoreDatabaseViewModel rdvm = RestoreDatabase_fm.DataContext as RestoreDatabaseViewModel;
                // The model is validated before the password is checked. An invalid model starts
                // nothing and is only logged.
                if (rdvm != null && rdvm.IsValid)
                {
                    //checking for password
                    if (UserService.CheckPassword(Password_pb.Password) != PasswordCheckResult.Correct)
                    {
                        // A wrong password reuses Validation_lb with the restore-specific message
                        // and starts no work.
                        Validation_lb.Content = Settings.RestoreDatabase_YourPassword_Error;
                        Validation_lb.Visibility = Visibility.Visible;
                        log.Warn(nameof(ConfirmButton_Click), UserService.username, null, "Wrong password entered");
                        return;
                    }
                    //BackgroundWorker
                    BackgroundWorker sqlWorker = new BackgroundWorker();
                    sqlWorker.DoWork += new DoWorkEventHandler(SqlWorker_DoWork);
                    sqlWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SqlWorker_RunWorkerCompleted);
                    // The view model is passed as the worker's argument, so DoWork reads the
                    // server, database and file from it. The busy indicator set next stays on
                    // until the completed handler clears it.
                    sqlWorker.RunWorkerAsync(rdvm);
                    Restore_bi.IsBusy = true;
                    //LOG
                    log.Info(nameof(ConfirmButton_Click), UserService.username, null, "Success");
                }
                else
                {
                    log.Warn(nameof(ConfirmButton_Click), UserService.username, "Connection string:" + ConnectionStringForLog(), "Not valid model");
                }
            }
            catch (Exception ex)
            {
                log.Error(nameof(ConfirmButton_Click), UserService.username, "Connection string:" + ConnectionStringForLog(), "", ex);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            log.Info(nameof(CancelButton_Click), UserService.username, null, "Success");
            Close();
        }

        private void SqlWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                RestoreDatabaseViewModel rdvm = (RestoreDatabaseViewModel)e.Argument;
                // Empties the pool for this connection string so that pooled connections this
                // process holds are released before the restore runs.
                using (SqlConnection connection = new SqlConnection(AppSettings.sql)) SqlConnection.ClearPool(connection);
                // Runs synchronously on the worker thread. Any exception, SQL or otherwise, is
                // caught below and only sets restoreSuccessful to false.
                BackupRestore.RestoreDatabase(rdvm.ServerName, rdvm.DatabaseName, rdvm.FileLocation);
                restoreSuccessful = true;
                log.Info(nameof(SqlWorker_DoWork), UserService.username, "Server:" + rdvm.ServerName + ";Database:" + rdvm.DatabaseName + ";Location:" + rdvm.FileLocation, "Success");
            }
            catch (SqlException ex)
            {
                restoreSuccessful = false;
                log.Error(nameof(SqlWorker_DoWork), UserService.username, "Connection string:" + ConnectionStringForLog(), "", ex);
            }
            catch (Exception ex)
            {
                restoreSuccessful = false;
                log.Error(nameof(SqlWorker_DoWork), UserService.username, "Connection string:" + ConnectionStringForLog(), "", ex);
            }
        }

        private void SqlWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Dispatcher.Invoke runs the block on the UI thread, where the busy indicator and
                // the windows are touched.
                Dispatcher.Invoke(() =>
                {
                    Restore_bi.IsBusy = false;
                    if (restoreSuccessful)
                    {
                        InformationWindow.Show(new InformationViewModel()
                        {
                            Content = Settings.RestoreDatabase_InfoWindow_RestoreSuccessful_Content,
                            Confirm = Settings.RestoreDatabase_InfoWindow_RestoreSuccessful_Confirm
                        });
                        // DialogResult is set only on success. An unsuccessful restore leaves the
                        // window open for another attempt.
                        DialogResult = true;
                        Close();
                    }
                    else
                    {
                        InformationWindow.Show(new InformationViewModel()
                        {
                            Content = Settings.RestoreDatabase_InfoWindow_RestoreUnsuccessful_Content,
                            Confirm = Settings.RestoreDatabase_InfoWindow_RestoreUnsuccessful_Confirm
                        });
                    }
                });
                log.Info(nameof(SqlWorker_RunWorkerCompleted), UserService.username, string.Format("Reset successful: {0}", restoreSuccessful), "Success");
            }
            catch (Exception ex)
            {
                log.Error(nameof(SqlWorker_RunWorkerCompleted), UserService.username, string.Format("Reset successful: {0}", restoreSuccessful), "", ex);
            }
        }

        /// <summary>
        /// Static and self-contained, so both UI and worker code can log the connection string
        /// without its password. A non-empty password is replaced, and the builder rewrites
        /// keywords to their canonical names. For example, "Server=.;Database=X;User
        /// ID=u;Password=p" comes back as "Data Source=.;Initial Catalog=X;User
        /// ID=u;Password=*****".
        /// </summary>
        private static string ConnectionStringForLog()
        {
            try
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(AppSettings.sql);
                if (!string.IsNullOrEmpty(builder.Password))
                {
                    builder.Password = "*****";
                }
                return builder.ConnectionString;
            }
            catch (Exception)
            {
                // A connection string the builder cannot parse yields an empty string, so building
                // a log message never throws from here.
                return string.Empty;
            }
        }
    }
}
