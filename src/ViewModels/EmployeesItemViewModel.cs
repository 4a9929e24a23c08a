/*
 * One row of the employees list. Work position, business unit and working schedule each appear
 * twice, as an integer Id and as a text name. The text names and the other display fields go
 * through Set, while Id and the three Id properties are plain.
 */
namespace WorkingHours.ViewModels
{
    public class EmployeesItemViewModel : ObservableViewModel
    {
        private string fullName;
        private int personalNumber;
        private bool active;
        private bool employed;
        private string workPosition;
        private string businessUnit;
        private string workingSchedule;
        private string card;
        private bool usePin;
        private bool useFingerprint;

        public int Id { get; set; }

        public string FullName { get => fullName; set => Set(ref fullName, value); }

        public int PersonalNumber { get => personalNumber; set => Set(ref personalNumber, value); }

        public bool Active { get => active; set => Set(ref active, value); }

        public bool Employed { get => employed; set => Set(ref employed, value); }

        /// <summary>
        /// Changing this Id does not update WorkPosition; the name must be set separately, and the
        /// same holds for BusinessUnitId and WorkingScheduleId.
        /// </summary>
        public int WorkPositionId { get; set; }

        public string WorkPosition { get => workPosition; set => Set(ref workPosition, value); }

        public int BusinessUnitId { get; set; }

        public string BusinessUnit { get => businessUnit; set => Set(ref businessUnit, value); }

        public int WorkingScheduleId { get; set; }

        public string WorkingSchedule { get => workingSchedule; set => Set(ref workingSchedule, value); }

        public string Card { get => card; set => Set(ref card, value); }

        public bool UsePin { get => usePin; set => Set(ref usePin, value); }

        public bool UseFingerprint { get => useFingerprint; set => Set(ref useFingerprint, value); }
    }
}
