/*
 * Builds one row of the events report from an EventViewModel. It turns values into display text,
 * joins the two card parts into one string, and maps each of three boolean flags to its own
 * localized yes/no resource pair.
 */
using System;
using WorkingHours.Services;
using WorkingHours.ValueConverters;
using WorkingHours.ViewModels;
using R = WorkingHours.Resources.Reports;

namespace WorkingHours.ViewModels
{
    public class DataGridEventsReportItemViewModel
    {
        public DataGridEventsReportItemViewModel(EventViewModel e)
        {
            // Plain ToString with no format, so the text follows that type's default formatting.
            Created = e.Created.ToString();
            EventValidity = e.EventValidity;
            Employee = e.Employee;
            PersonalNumber = e.PersonalNumber;
            Authentication = e.Authentication.ToString();
            // Joins the two parts with a colon, so parts 12 and 345 give "12:345".
            Card = $"{e.Card1Part}:{e.Card2Part}";
            Controller = e.Controller;
            // The type code is turned into display text by the converter's static ConvertFromCode.
            Type = EventTypeToStringConverter.ConvertFromCode(e.Type);
            Notice = e.Notice;
            Changed = e.Changed ? R.DataGridEvents_Changed_Yes : R.DataGridEvents_Changed_No;
            // Unlike the employees report, Added and Removed each use their own yes/no resource
            // pair.
            Added = e.Added ? R.DataGridEvents_Added_Yes : R.DataGridEvents_Added_No;
            Removed = e.Removed ? R.DataGridEvents_Removed_Yes : R.DataGridEvents_Removed_No;
        }

        public string Created { get; set; }
        /// <summary>
        /// EventValidity keeps its enum type instead of becoming text.
        /// </summary>
        public EventValidityType EventValidity { get; set; }
        public string Employee { get; set; }
        public int PersonalNumber { get; set; }
        public string Authentication { get; set; }
        public string Card { get; set; }
        public string Controller { get; set; }
        public string Type { get; set; }
        public string Notice { get; set; }
        public string Changed { get; set; }
        public string Added { get; set; }
        public string Removed { get; set; }
    }
}
