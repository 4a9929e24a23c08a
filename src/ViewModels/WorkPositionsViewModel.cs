/*
 * Holds the work positions listed in the view, and lets WPF bindings read the list while other
 * threads change it.
 */
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace WorkingHours.ViewModels
{
    public class WorkPositionsViewModel
    {
        private readonly object _workPositionsCollectionLock;

        private ObservableCollection<WorkPositionItemViewModel> _workPositions;

        public ObservableCollection<WorkPositionItemViewModel> WorkPositions
        {
            get
            {
                return _workPositions;
            }
            set
            {
                _workPositions = value;
                BindingOperations.EnableCollectionSynchronization(_workPositions, _workPositionsCollectionLock);
            }
        }

        public WorkPositionsViewModel()
        {
            // Created first because the WorkPositions setter registers each new collection with
            // this lock.
            _workPositionsCollectionLock = new object();
            WorkPositions = new ObservableCollection<WorkPositionItemViewModel>();
        }
    }
}
