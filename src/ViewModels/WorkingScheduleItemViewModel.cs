/*
 * A working schedule row: name, hour type, default flag and count raise PropertyChanged through
 * Set, while Id does not. ToString lists all five values as name:value; pairs, e.g.
 * "IsDefault:True;".
 */
using System.Text;
using WorkingHours.Services;

namespace WorkingHours.ViewModels
{
    public class WorkingScheduleItemViewModel : ObservableViewModel
    {
        private string name;
        private WorkingHourType type;
        private bool isDefault;
        private int count;

        public int Id { get; set; }

        public string Name { get => name; set => Set(ref name, value); }

        public WorkingHourType Type { get => type; set => Set(ref type, value); }

        public bool IsDefault { get => isDefault; set => Set(ref isDefault, value); }

        public int Count { get => count; set => Set(ref count, value); }

        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.Append($"Id:{Id};");
            sb.Append($"Name:{Name};");
            sb.Append($"Type:{Type};");
            sb.Append($"IsDefault:{IsDefault};");
            sb.Append($"Count:{Count};");

            return sb.ToString();
        }
    }
}
