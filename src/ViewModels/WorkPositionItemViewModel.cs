/*
 * A work position row whose name, description and count notify bindings through Set; ToString
 * prints Id, Name, Description and Count as name:value; pairs.
 */
using System.Text;

namespace WorkingHours.ViewModels
{
    public class WorkPositionItemViewModel : ObservableViewModel
    {
        private string name;
        private string description;
        private int count;

        /// <summary>
        /// Id does not go through Set, so changes to it raise no notification.
        /// </summary>
        public int Id { get; set; }

        public string Name { get => name; set => Set(ref name, value); }

        public string Description { get => description; set => Set(ref description, value); }

        public int Count { get => count; set => Set(ref count, value); }

        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.Append($"Id:{Id};");
            sb.Append($"Name:{Name};");
            sb.Append($"Description:{Description};");
            sb.Append($"Count:{Count};");

            return sb.ToString();
        }
    }
}
