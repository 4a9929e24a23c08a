/*
 * Holds the users list for binding and registers each list assigned to Users for cross-thread
 * collection synchronization.
 */
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace WorkingHours.ViewModels
{
    public class UsersViewModel
    {
        /// <summary>
        /// Created in the constructor before Users is set, because the setter passes it to
        /// EnableCollectionSynchronization, which needs a non-null lock.
        /// </summary>
        private readonly object _usersCollectionLock;

        private ObservableCollection<UserItemViewModel> _users;

        public ObservableCollection<UserItemViewModel> Users
        {
            get
            {
                return _users;
            }
            set
            {
                _users = value;
                BindingOperations.EnableCollectionSynchronization(_users, _usersCollectionLock);
            }
        }

        public UsersViewModel()
        {
            _usersCollectionLock = new object();
            Users = new ObservableCollection<UserItemViewModel>();
        }
    }
}
