/*
 * One row of the holidays list; Name and Date go through Set, while Id is a plain property.
 */
using System;

namespace WorkingHours.ViewModels
{
    public class HolidayItemViewModel : ObservableViewModel
    {
        private string name;
        private DateTime date;

        public int Id { get; set; }

        public string Name { get => name; set => Set(ref name, value); }

        public DateTime Date { get => date; set => Set(ref date, value); }
    }
}
