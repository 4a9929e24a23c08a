/*
 * One claim of a user, keyed by UserId together with Id.
 */
using WorkingHours.Services;

namespace WorkingHours.Models
{
    public class UserClaim
    {
        public int Id { get; set; }

        public int UserId { get; set; }

        public UserClaimType Type { get; set; }
    }
}
