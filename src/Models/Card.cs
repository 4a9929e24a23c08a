/*
 * Credential settings for one employee: card number parts, an optional PIN and fingerprint use.
 * Controllers and Controller.Cards are collections of each other, which Entity Framework maps as
 * many-to-many.
 */
using System.Collections.Generic;
using WorkingHours.Services;

namespace WorkingHours.Models
{
    public class Card
    {
        public int Id { get; set; }

        public bool UseCard { get; set; }

        public bool CardWithPin { get; set; }

        public int FirstPart { get; set; }

        public int SecondPart { get; set; }

        public bool UsePin { get; set; }

        public int? Pin { get; set; }

        public bool UseFingerprint { get; set; }

        public AuthenticationByte Authentication { get; set; }

        public virtual ICollection<Controller> Controllers { get; set; }
    }
}
