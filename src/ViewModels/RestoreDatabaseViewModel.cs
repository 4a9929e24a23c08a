/*
 * Restore form holding server, database and backup file location; only the file location must be
 * non-blank.
 */
namespace WorkingHours.ViewModels
{
    public class RestoreDatabaseViewModel
    {
        public string ServerName { get; set; }

        public string DatabaseName { get; set; }

        public string FileLocation { get; set; }

        public bool IsValid => !string.IsNullOrWhiteSpace(FileLocation);
    }
}
