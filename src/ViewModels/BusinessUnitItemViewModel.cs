/*
 * One row of the business units list; Name, Description and Count go through ObservableViewModel's
 * Set, while Id is a plain property.
 */
namespace WorkingHours.ViewModels
{
    public class BusinessUnitItemViewModel : ObservableViewModel
    {
        private string name;
        private string description;
        private int count;

        public int Id { get; set; }

        public string Name { get => name; set => Set(ref name, value); }

        public string Description { get => description; set => Set(ref description, value); }

        public int Count { get => count; set => Set(ref count, value); }
    }
}
