/*
 * Holiday form input; IsValid needs a non-blank Name and a chosen Date.
 */
using System;

namespace WorkingHours.ViewModels
{
    public class HolidayViewModel
    {
        public string Name { get; set; }

        public DateTime? Date { get; set; }

        public bool IsValid => !string.IsNullOrWhiteSpace(Name) && Date.HasValue;
    }
}
