/*
 * Database login input; IsValid needs only a non-blank ServerName, so Username and Password may be
 * empty.
 */
namespace WorkingHours.ViewModels
{
    public class DatabaseViewModel
    {
        public bool IsLogged { get; set; }

        public string ServerName { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public bool IsValid => !string.IsNullOrWhiteSpace(ServerName);
    }
}
