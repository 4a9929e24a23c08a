/*
 * A controller as listed for an employee, with a Selected flag; all plain properties with no Set
 * calls.
 */
using WorkingHours.Services;

namespace WorkingHours.ViewModels
{
    public class EmployeeControllerViewModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public byte NodeId { get; set; }

        public ControllerType Type { get; set; }

        public ControllerInterfaceType InterfaceType { get; set; }

        public bool Selected { get; set; }
    }
}
