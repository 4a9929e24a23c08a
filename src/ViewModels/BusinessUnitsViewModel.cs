/*
 * Holds the business units list and registers each collection assigned to it for WPF collection
 * synchronization under one lock object, so it can be changed off the UI thread.
 */
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace WorkingHours.ViewModels
{
    public class BusinessUnitsViewModel
    {
        private readonly object _businessUnitsCollectionLock;

        private ObservableCollection<BusinessUnitItemViewModel> _businessUnits;

        public ObservableCollection<BusinessUnitItemViewModel> BusinessUnits
        {
            get
            {
                return _businessUnits;
            }
            set
            {
                _businessUnits = value;
                BindingOperations.EnableCollectionSynchronization(_businessUnits, _businessUnitsCollectionLock);
            }
        }

        public BusinessUnitsViewModel()
        {
            // The lock is created before BusinessUnits is first set, because the setter needs it
            // for the registration.
            _businessUnitsCollectionLock = new object();
            BusinessUnits = new ObservableCollection<BusinessUnitItemViewModel>();
        }
    }
}
