/*
 * Adds an employee choice to the event form: EmployeeId 0 gives the employee error text, and every
 * other property or id falls back to the base validation.
 */
using System.Collections.Generic;
using WorkingHours.Models;

namespace WorkingHours.ViewModels
{
    public class NewEventViewModel : EventScheduleViewModel
    {
        public List<Employee> Employees { get; set; }

        public int EmployeeId { get; set; }

        protected override string Validate(string propertyName)
        {
            return propertyName == nameof(EmployeeId) && EmployeeId == 0 ? Resources.Events.Event_Employee_Error : base.Validate(propertyName);
        }
    }
}
