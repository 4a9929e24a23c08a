/*
 * Pairs a notice text with an EventValidityType result, with no logic of its own.
 */
using WorkingHours.Services;

namespace WorkingHours.ViewModels
{
    public class CheckEventViewModel
    {
        public string Notice { get; set; }

        public EventValidityType EventValidity { get; set; }
    }
}
