using System.Collections.Generic;
using WorkingHours.Services;

namespace WorkingHours.ViewModels
{
    public class UserViewModel
    {
        public bool UsernameReadOnly { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string ConfirmPassword { get; set; }

        public IEnumerable<UserLevel> Levels { get; set; }

        public UserLevel? Level { get; set; }

        public bool Active { get; set; }

        public List<UserClaimViewModel> Claims { get; set; }

        /// <summary>
        /// A new user needs a password; a changed one keeps the old password when it is left empty
        /// </summary>
        public bool IsValid => !string.IsNullOrWhiteSpace(Username) && Level.HasValue
            && (UsernameReadOnly || !string.IsNullOrEmpty(Password)) && (Password ?? "") == (ConfirmPassword ?? "");
    }
}
