/*
 * Holds the inputs for a database backup and reports field errors through DataErrorViewModel,
 * requiring FileLocation and FileName with error texts from the Settings resources. ToString
 * renders all four fields as Name:value; pairs.
 */
using System.Text;
using WorkingHours.Resources;

namespace WorkingHours.ViewModels
{
    public class BackupDatabaseViewModel : DataErrorViewModel
    {
        public string ServerName { get; set; }

        public string DatabaseName { get; set; }

        public string FileLocation { get; set; }

        public string FileName { get; set; }

        protected override string Validate(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(FileLocation):
                    return Required(FileLocation, Settings.BackupDatabase_FileLocation_Error);
                case nameof(FileName):
                    return Required(FileName, Settings.BackupDatabase_FileName_Error);
                default:
                    // ServerName, DatabaseName and any other property report no error, so they
                    // never make IsValid false.
                    return null;
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.Append($"ServerName:{ServerName};");
            sb.Append($"DatabaseName:{DatabaseName};");
            sb.Append($"FileLocation:{FileLocation};");
            sb.Append($"FileName:{FileName};");

            return sb.ToString();
        }
    }
}
