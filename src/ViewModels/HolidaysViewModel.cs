/*
 * Holds the holidays list and registers each collection assigned to it for WPF collection
 * synchronization under one lock object, so it can be changed off the UI thread.
 */
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace WorkingHours.ViewModels
{
    public class HolidaysViewModel
    {
        private readonly object _holidaysCollectionLock;

        private ObservableCollection<HolidayItemViewModel> _holidays;

        public ObservableCollection<HolidayItemViewModel> Holidays
        {
            get
            {
                return _holidays;
            }
            set
            {
                _holidays = value;
                BindingOperations.EnableCollectionSynchronization(_holidays, _holidaysCollectionLock);
            }
        }

        public HolidaysViewModel()
        {
            // Created before Holidays is first set, because the setter needs the lock.
            _holidaysCollectionLock = new object();
            Holidays = new ObservableCollection<HolidayItemViewModel>();
        }
    }
}
