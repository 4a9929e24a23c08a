/*
 * Mutable record for one employee entry tied to a controller: integer identifiers, a card number
 * split into two separate integer parts, PIN and fingerprint flags, and a Selected flag. It has no
 * behaviour of its own.
 */
using WorkingHours.Services;

namespace WorkingHours.ViewModels
{
    public class ControllerEmployeesViewModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int PersonalNumber { get; set; }

        public int ControllerPosition { get; set; }

        public int Card1Part { get; set; }

        public int Card2Part { get; set; }

        public bool UsePin { get; set; }

        public bool UseFingerprint { get; set; }

        public bool Selected { get; set; }
    }
}
