/*
 * A claim type with a tick flag, for claim checklists.
 */
using WorkingHours.Services;

namespace WorkingHours.ViewModels
{
    public class UserClaimViewModel
    {
        public UserClaimType Type { get; set; }

        public bool Selected { get; set; }
    }
}
