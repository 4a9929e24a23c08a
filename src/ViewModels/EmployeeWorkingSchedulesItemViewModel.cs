/*
 * Name with a nullable Id, so an entry can exist without an identifier.
 */
namespace WorkingHours.ViewModels
{
    public class EmployeeWorkingSchedulesItemViewModel
    {
        public int? Id { get; set; }

        public string Name { get; set; }
    }
}
