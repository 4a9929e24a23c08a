/*
 * Lets a user holding the LanguageSettings claim pick the interface language. On load it reads the
 * saved language name from the language file and offers every LanguageType value. On confirm it
 * replaces the file with the chosen name and closes with DialogResult true. Errors are logged and
 * leave the window open.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using WorkingHours.Resources;
using WorkingHours.Services;
using WorkingHours.ViewModels;

namespace WorkingHours.Views
{
    /// <summary>
    /// Interaction logic for LanguageWindow.xaml
    /// </summary>
    public partial class LanguageWindow : Window
    {
        private readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger(nameof(LanguageWindow)));

        public LanguageWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!UserService.Claims.Contains(UserClaimType.LanguageSettings))
                {
                    Close();
                    log.Warn(nameof(Window_Loaded), UserService.username, null, LoggerResource.Unauthorized);
                    return;
                }

                LanguageType language;
                // A missing file or text that does not parse falls back to English. Trim first
                // drops surrounding whitespace and line breaks, and Enum.TryParse also accepts a
                // numeric text, which parses to that enum value.
                if (!File.Exists(AppSettings.LanguageFilePath) || !Enum.TryParse(File.ReadAllText(AppSettings.LanguageFilePath).Trim(), out language))
                {
                    language = LanguageType.English;
                }

                Language_fm.DataContext = new LanguagesViewModel()
                {
                    Language = language,
                    Languages = Enum.GetValues(typeof(LanguageType)).Cast<LanguageType>().ToList()
                };

                log.Info(nameof(Window_Loaded), UserService.username, $"Language:{language}", LoggerResource.Success);
            }
            catch (Exception ex)
            {
                log.Error(nameof(Window_Loaded), UserService.username, null, LoggerResource.ErrorInfo, ex);
            }
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LanguagesViewModel model = (LanguagesViewModel)Language_fm.DataContext;

                // The file ends up holding only the enum name, e.g. "English", which Window_Loaded
                // reads back; GetBytes adds no byte-order mark even though the encoding was
                // created with one.
                if (File.Exists(AppSettings.LanguageFilePath))
                {
                    File.Delete(AppSettings.LanguageFilePath);
                }
                using (FileStream fs = File.Create(AppSettings.LanguageFilePath))
                {
                    byte[] text = new UTF8Encoding(true).GetBytes(model.Language.ToString());
                    fs.Write(text, 0, text.Length);
                }

                // Set before Close so the caller's ShowDialog returns true; cancelling closes
                // without it.
                DialogResult = true;
                Close();
                log.Info(nameof(ConfirmButton_Click), UserService.username, $"Language:{model.Language}", LoggerResource.Success);
            }
            catch (Exception ex)
            {
                log.Error(nameof(ConfirmButton_Click), UserService.username, null, LoggerResource.ErrorInfo, ex);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
            log.Info(nameof(CancelButton_Click), UserService.username, null, LoggerResource.Canceled);
        }
    }
}
