/*
 * Holds the employee item list and registers it for cross-thread changes under a private lock.
 */
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace WorkingHours.ViewModels
{
    public class EmployeesViewModel
    {
        private readonly object _employeesCollectionLock;

        private ObservableCollection<EmployeesItemViewModel> _employees;

        public ObservableCollection<EmployeesItemViewModel> Employees
        {
            get
            {
                return _employees;
            }
            set
            {
                _employees = value;
                // Every assigned collection is registered again with the same lock, so replacing
                // the list keeps cross-thread updates working. Assigning null throws here.
                BindingOperations.EnableCollectionSynchronization(_employees, _employeesCollectionLock);
            }
        }

        public EmployeesViewModel()
        {
            // Must run before the Employees assignment, because the setter hands this lock to
            // EnableCollectionSynchronization.
            _employeesCollectionLock = new object();
            Employees = new ObservableCollection<EmployeesItemViewModel>();
        }
    }
}
