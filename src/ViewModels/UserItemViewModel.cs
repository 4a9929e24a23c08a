/*
 * One user row that updates bound controls: username, level and active raise PropertyChanged
 * through Set, and ToString lists all four values as name:value; pairs.
 */
using System.Text;
using WorkingHours.Services;

namespace WorkingHours.ViewModels
{
    public class UserItemViewModel : ObservableViewModel
    {
        private string username;
        private UserLevel level;
        private bool active;

        /// <summary>
        /// Id is a plain property, so changing it does not notify bindings.
        /// </summary>
        public int Id { get; set; }

        public string Username { get => username; set => Set(ref username, value); }

        public UserLevel Level { get => level; set => Set(ref level, value); }

        public bool Active { get => active; set => Set(ref active, value); }

        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.Append($"Id:{Id};");
            sb.Append($"Username:{Username};");
            sb.Append($"Level:{Level};");
            sb.Append($"Active:{Active};");

            return sb.ToString();
        }
    }
}
