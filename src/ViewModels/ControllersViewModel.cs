/*
 * Holds the controller items shown in a WPF view. Each collection assigned is registered with a
 * lock, so bindings accept changes from other threads made under that lock.
 */
namespace WorkingHours.ViewModels
{
    using System.Collections.ObjectModel;
    using System.Windows.Data;

    public class ControllersViewModel
    {
        private readonly object _controllersCollectionLock;
        private ObservableCollection<ControllerItemViewModel> _controllers;
        public ObservableCollection<ControllerItemViewModel> Controllers
        {
            get { return _controllers; }
            set
            {
                _controllers = value;
                // Runs on every assignment, because the registration belongs to one collection
                // instance.
                BindingOperations.EnableCollectionSynchronization(_controllers, _controllersCollectionLock);
            }
        }

        public ControllersViewModel()
        {
            _controllersCollectionLock = new object();
            Controllers = new ObservableCollection<ControllerItemViewModel>();
        }
    }
}
