/*
 * Holds application-wide paths and runtime settings. Every file lives in a WorkingHours directory
 * under the user's roaming AppData folder, with settings files in its Settings subfolder. The
 * mutable fields start at defaults and can be replaced at run time.
 */
using System;

namespace WorkingHours.Services
{
    public static class AppSettings
    {
        public static readonly string appDataFolder = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\WorkingHours";
        public static readonly string logsFolder = appDataFolder + "\\Logs";
        public static readonly string settingsFolder = appDataFolder + "\\Settings";
        public static readonly string licenseFilePath = appDataFolder + "\\license.lic";
        public static readonly string LanguageFilePath = settingsFolder + "\\language.txt";
        public static readonly string sqlFilePath = settingsFolder + "\\sql.txt";
        public static readonly string minumumTimeBetweenEventsFilePath = settingsFolder + "\\minumumTimeBetweenEvents.txt";
        public static readonly string loggerDetailSettingsFilePath = settingsFolder + "\\loggerDetailSettings.txt";
        public static readonly string nightFilePath = settingsFolder + "\\nightTime.txt";

        public static int minimumTimeBetweenEvents = 10;

        /// <summary>
        /// The night window crosses midnight, running from 22:00 to 06:00 the next day, so the
        /// start is later than the end.
        /// </summary>
        public static TimeSpan nightTimeStart = new TimeSpan(22, 0, 0);
        public static TimeSpan nightTimeEnd = new TimeSpan(6, 0, 0);

        /// <summary>
        /// Starts null until a value is assigned elsewhere.
        /// </summary>
        public static string sql = null;

        //registry
        public static readonly string registryDateOfInstallEncriptionKey = "REGISTRY_ENCRYPTION_KEY_PLACEHOLDER";
        public static readonly string registryName = "NGDTWqKkhGrdBAaN";
        public static readonly string registryKeyName = "U8HCLCpncwxXSUTn";

        public static int? numberOfDaysForOldEvents = null;

        public static bool additionalBreaksMinusTotal = false;
    }
}
