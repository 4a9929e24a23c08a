/*
 * Application login account; Password holds hashed bytes, and Claims are owned by the user through
 * a composite key.
 */
using System.Collections.Generic;
using WorkingHours.Services;

namespace WorkingHours.Models
{
    public class User
    {
        public int Id { get; set; }

        public string Username { get; set; }

        public byte[] Password { get; set; }

        public UserLevel Level { get; set; }

        public bool Active { get; set; }

        public virtual ICollection<UserClaim> Claims { get; set; }
    }
}
