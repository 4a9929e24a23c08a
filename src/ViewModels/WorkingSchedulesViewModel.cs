/*
 * Holds the working schedules list for binding; every list assigned to WorkingSchedules is
 * registered with one lock so WPF can synchronize access to it across threads.
 */
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace WorkingHours.ViewModels
{
    public class WorkingSchedulesViewModel
    {
        /// <summary>
        /// Must exist before the constructor assigns WorkingSchedules, because the setter hands it
        /// to EnableCollectionSynchronization.
        /// </summary>
        private readonly object _workingSchedulesCollectionLock;

        private ObservableCollection<WorkingScheduleItemViewModel> _workingSchedules;

        public ObservableCollection<WorkingScheduleItemViewModel> WorkingSchedules
        {
            get
            {
                return _workingSchedules;
            }
            set
            {
                _workingSchedules = value;
                BindingOperations.EnableCollectionSynchronization(_workingSchedules, _workingSchedulesCollectionLock);
            }
        }

        public WorkingSchedulesViewModel()
        {
            _workingSchedulesCollectionLock = new object();
            WorkingSchedules = new ObservableCollection<WorkingScheduleItemViewModel>();
        }
    }
}
