/*
 * Shows this machine's activation ID, lets the user copy it, and accepts a license text that
 * AppLicenceService validates. A Valid or Trial license is written to the license file, and an
 * information dialog describes the granted version before the window closes with DialogResult
 * true. Opened as the start window, closing it any other way shuts the application down; opened
 * from settings, it needs the ActivationSettings claim. Each handler logs its outcome and catches
 * its own exceptions.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using QLicense;
using WorkingHours.Services;
using WorkingHours.ViewModels;
using Settings = WorkingHours.Resources.Settings;

namespace WorkingHours.Views
{
    public partial class ActivationWindow : Window
    {
        private readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger(nameof(ActivationWindow)));
        /// <summary>
        /// True when the window is shown at startup: it then skips the claim check, and an
        /// unconfirmed close ends the application.
        /// </summary>
        private readonly bool startWindow;

        public ActivationWindow(bool startWindow)
        {
            InitializeComponent();
            this.startWindow = startWindow;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Close here raises Window_Closed, which does nothing because startWindow is false
                // on this path.
                if (!startWindow && !UserService.Claims.Contains(UserClaimType.ActivationSettings))
                {
                    Close();
                    log.Warn(nameof(Window_Loaded), UserService.username, null, "Unauthorized");
                    return;
                }
                ActivationID_tb.Text = AppLicenceService.GenerateAppUserID();
                log.Info(nameof(Window_Loaded), UserService.username, $"Start window:{startWindow}", "Success");
            }
            catch (Exception ex)
            {
                log.Error(nameof(Window_Loaded), UserService.username, $"Start window:{startWindow}", "", ex);
            }
        }

        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Clipboard.SetText(ActivationID_tb.Text);
                log.Info(nameof(CopyButton_Click), UserService.username, "Activation ID:" + ActivationID_tb.Text, "Success");
            }
            catch (Exception ex)
            {
                log.Error(nameof(CopyButton_Click), UserService.username, "Activation ID:" + ActivationID_tb.Text, "", ex);
            }
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LicenseStatus status = AppLicenceService.ValidateLicense(Licence_tb.Text);
                // Any other status leaves the window open with nothing written.
                if (status != LicenseStatus.Valid && status != LicenseStatus.Trial)
                {
                    log.Warn(nameof(ConfirmButton_Click), UserService.username, $"Status:{status}", "License not accepted");
                    return;
                }

                // Saved only after the status check passes; a write failure jumps to the catch,
                // and the window stays open.
                File.WriteAllText(AppSettings.licenseFilePath, Licence_tb.Text);

                string content;
                if (status == LicenseStatus.Trial)
                {
                    content = AppLicenceService.isProfessionalVersion ? Settings.Activation_InfoWindow_TrialProVersion_Content : Settings.Activation_InfoWindow_TrialBasicVersion_Content;
                }
                else
                {
                    content = AppLicenceService.isProfessionalVersion ? Settings.Activation_InfoWindow_FullProVersion_Content : Settings.Activation_InfoWindow_FullBasicVersion_Content;
                }
                // The text's "{Machine name}" and "{0}" placeholders become the machine name and
                // the remaining trial days; Show blocks until the dialog is dismissed.
                InformationWindow.Show(new InformationViewModel()
                {
                    Title = Settings.Activation_Title,
                    Content = content.Replace("{Machine name}", Environment.MachineName).Replace("{0}", AppLicenceService.trialRemainingDays.ToString()),
                    Confirm = Settings.Activation_Confirm_btn
                });

                // Set before Close so that Window_Closed sees true and keeps the application
                // running; WPF allows this only when the window was opened with ShowDialog.
                DialogResult = true;
                Close();
                log.Info(nameof(ConfirmButton_Click), UserService.username, $"Status:{status}", "Success");
            }
            catch (Exception ex)
            {
                log.Error(nameof(ConfirmButton_Click), UserService.username, null, "", ex);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            log.Info(nameof(CancelButton_Click), UserService.username, $"Start window:{startWindow}", "Success");
            Close();
        }

        /// <summary>
        /// Runs on every close. For the start window, cancelling or closing from the title bar
        /// leaves DialogResult not true, so the application shuts down.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (startWindow && DialogResult != true)
            {
                log.Info(nameof(Window_Closed), UserService.username, null, "Application closing");
                Application.Current.Shutdown();
            }
        }
    }
}
