using WorkingHours.Services;

namespace WorkingHours.ViewModels
{
    public class PasswordViewModel
    {
        public string NewPassword { get; set; }

        public string ConfirmNewPassword { get; set; }

        /// <summary>
        /// A new password, confirmed, that is not the logged-in user's present one
        /// </summary>
        public bool IsValid => !string.IsNullOrEmpty(NewPassword) && NewPassword == ConfirmNewPassword && UserService.CheckPassword(NewPassword) != PasswordCheckResult.Correct;
    }
}
