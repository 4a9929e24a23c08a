/*
 * Code-behind for a dialog that backs up the application's SQL Server database to a .bak file.
 * When the dialog loads, it checks that the user has the database-settings claim. It then fills a
 * BackupDatabaseViewModel with the server and database taken from the configured connection
 * string. The user picks a folder, and on confirmation must re-enter their password before a
 * BackgroundWorker runs the backup off the UI thread. The worker records its outcome in a shared
 * field, which the completion handler reads to choose the success or failure message.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using WorkingHours.Resources;
using WorkingHours.Services;
using WorkingHours.ViewModels;

namespace WorkingHours.Views
{
    public partial class BackupDatabaseWindow : Window
    {
        /// <summary>
        /// Written by SqlWorker_DoWork on the worker thread and read by
        /// SqlWorker_RunWorkerCompleted; DoWork catches every exception, so this field, not
        /// e.Error, carries the outcome.
        /// </summary>
        private bool backupSuccessful;
        private readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger(nameof(BackupDatabaseWindow)));

        public BackupDatabaseWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Users without the DatabaseSettings claim get the window closed before any view
                // model is created, so the form never gets a DataContext.
                if (!UserService.Claims.Contains(UserClaimType.DatabaseSettings))
                {
                    Close();
                    log.Warn(nameof(Window_Loaded), UserService.username, null, "Unauthorized");
                    return;
                }
                // SqlConnectionStringBuilder maps "Server=X;Database=Y" to DataSource "X" and
                // InitialCatalog "Y", which become ServerName and DatabaseName.
                var builder = new SqlConnectionStringBuilder(AppSettings.sql);
                BackupDatabase_fm.DataContext = new BackupDatabaseViewModel { ServerName = builder.DataSource, DatabaseName = builder.InitialCatalog };
                log.Info(nameof(Window_Loaded), UserService.username, $"Server:{builder.DataSource};Database:{builder.InitialCatalog}", "Success");
            }
            catch (Exception exc)
            {
                log.Error(nameof(Window_Loaded), UserService.username, null, "", exc);
            }
        }

        private void LocationButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
                System.Windows.Forms.DialogResult result = fbd.ShowDialog();
                // A cancelled dialog or a blank path leaves FileLocation_tb unchanged.
                if (result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(fbd.SelectedPath))
                {
                    FileLocation_tb.Text = fbd.SelectedPath;
                    log.Info(nameof(LocationButton_Click), UserService.username, $"FilePath: {fbd.SelectedPath}", "Success");
                }
                else
                {
                    log.Warn(nameof(LocationButton_Click), UserService.username, $"Dialog result:{result};Selected path:{fbd.SelectedPath}", "Dialog result is false or selected path is empty");
                }
            }
            catch (Exception exc)
            {
                log.Error(nameof(LocationButton_Click), UserService.username, $"Selected path:{FileLocation_tb.Text}", "", exc);
            }
        }

        /// <summary>
        /// Runs the backup only for a valid model and a correct password; a wrong password shows
        /// the validation label and returns before any worker is created.
        /// </summary>
        [SuppressMessage("Major Bug", "S2583", Justification = "nameof(Model) wasn't working")]
        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BackupDatabaseViewModel Model = BackupDatabase_fm.DataContext as BackupDatabaseViewModel;
                if (Model != null && Model.IsValid)
                {
                    if (UserService.CheckPassword(Password_pb.Password) != PasswordCheckResult.Correct)
                    {
                        Validation_lb.Content = Settings.BackupDatabase_YourPassword_Error;
                        Validation_lb.Visibility = Visibility.Visible;
                        log.Warn(nameof(ConfirmButton_Click), UserService.username, null, "Wrong password entered");
                        return;
                    }
                    // A new worker is created on each confirm; the model object itself is handed
                    // to DoWork as its argument.
                    BackgroundWorker sqlWorker = new BackgroundWorker();
                    sqlWorker.DoWork += SqlWorker_DoWork;
                    sqlWorker.RunWorkerCompleted += SqlWorker_RunWorkerCompleted;
                    sqlWorker.RunWorkerAsync(Model);
                    // The busy indicator is set after RunWorkerAsync, and it is cleared in the
                    // completion handler.
                    Backup_bi.IsBusy = true;
                    log.Info(nameof(ConfirmButton_Click), UserService.username, $"Model:{Model.ToString()}", "Success");
                }
                else
                {
                    log.Warn(nameof(ConfirmButton_Click), UserService.username, null, "Not valid model");
                }
            }
            catch (Exception exc)
            {
                log.Error(nameof(ConfirmButton_Click), UserService.username, null, "", exc);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            log.Info(nameof(CancelButton_Click), UserService.username, null, "Success");
            Close();
        }

        /// <summary>
        /// Runs on a thread-pool thread, so it reads only the model passed in e.Argument and
        /// touches no controls.
        /// </summary>
        private void SqlWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                BackupDatabaseViewModel Model = (BackupDatabaseViewModel)e.Argument;
                // Target path is folder, backslash, name and ".bak": FileLocation "D:\Backups"
                // with FileName "hours" gives "D:\Backups\hours.bak".
                BackupRestore.BackupDatabase(Model.ServerName, Model.DatabaseName, Model.FileLocation + "\\" + Model.FileName + ".bak");
                backupSuccessful = true;
                log.Info(nameof(SqlWorker_DoWork), UserService.username, $"Model:{Model.ToString()}", "Success");
            }
            catch (SqlException exc)
            {
                backupSuccessful = false;
                log.Error(nameof(SqlWorker_DoWork), UserService.username, null, "", exc);
            }
            catch (Exception exc)
            {
                backupSuccessful = false;
                log.Error(nameof(SqlWorker_DoWork), UserService.username, null, "", exc);
            }
        }

        /// <summary>
        /// Called after DoWork has finished, so backupSuccessful already holds that run's result.
        /// </summary>
        private void SqlWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Dispatcher.Invoke runs the UI updates on the window's thread whichever thread
                // raised this event.
                Dispatcher.Invoke(new Action(() =>
                {
                    Backup_bi.IsBusy = false;
                    if (backupSuccessful == true)
                    {
                        InformationWindow.Show(new InformationViewModel { Content = Settings.BackupDatabase_InfoWindow_BackupSuccessful_Content, Confirm = Settings.BackupDatabase_InfoWindow_BackupSuccessful_Confirm });
                        // Only a successful backup closes the window; on failure the window stays
                        // open with its entered values.
                        Close();
                    }
                    else
                    {
                        InformationWindow.Show(new InformationViewModel { Content = Settings.BackupDatabase_InfoWindow_BackupUnsuccessful_Content, Confirm = Settings.BackupDatabase_InfoWindow_BackupUnsuccessful_Confirm });
                    }
                }));
                log.Info(nameof(SqlWorker_RunWorkerCompleted), UserService.username, $"Backup successful: {backupSuccessful}", "Success");
            }
            catch (Exception exc)
            {
                log.Error(nameof(SqlWorker_RunWorkerCompleted), UserService.username, $"Backup successful: {backupSuccessful}", "", exc);
            }
        }
    }
}
