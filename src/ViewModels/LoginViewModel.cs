/*
 * Login input that is valid once the username has a non-blank character.
 */
namespace WorkingHours.ViewModels
{
    public class LoginViewModel
    {
        public string Username { get; set; }

        public bool IsValid => !string.IsNullOrWhiteSpace(Username);
    }
}
