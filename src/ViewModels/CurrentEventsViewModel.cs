/*
 * Holds the current events list and registers each collection assigned to it for WPF collection
 * synchronization under one lock object, so it can be changed off the UI thread.
 */
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace WorkingHours.ViewModels
{
    public class CurrentEventsViewModel
    {
        private readonly object _eventsCollectionLock;

        private ObservableCollection<EventViewModel> _events;

        public ObservableCollection<EventViewModel> Events
        {
            get
            {
                return _events;
            }
            set
            {
                _events = value;
                BindingOperations.EnableCollectionSynchronization(_events, _eventsCollectionLock);
            }
        }

        public CurrentEventsViewModel()
        {
            // Created before Events is first set, because the setter needs the lock.
            _eventsCollectionLock = new object();
            Events = new ObservableCollection<EventViewModel>();
        }
    }
}
