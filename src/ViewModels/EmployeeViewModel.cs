/*
 * Form data for an employee: names, personal number, work position, business unit, up to three
 * schedules, controller position and how the employee authenticates. Validate gives each
 * property's error for the form. Three static helpers query the employees table to propose a free
 * controller position, propose the next personal number, and check whether a position is taken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WorkingHours.DAL;
using WorkingHours.Models;
using WorkingHours.Resources;
using WorkingHours.Services;

namespace WorkingHours.ViewModels
{
    public class EmployeeViewModel : DataErrorViewModel
    {
        private int? card1Part;
        private int? card2Part;

        public string Name { get; set; }

        public string Surname { get; set; }

        public int? PersonalNumber { get; set; }

        public List<WorkPosition> WorkPositions { get; set; }

        public int WorkPositionId { get; set; }

        public List<BusinessUnit> BusinessUnits { get; set; }

        public int BusinessUnitId { get; set; }

        public List<WorkingSchedule> Schedules { get; set; }

        public List<EmployeeWorkingSchedulesItemViewModel> Schedules23 { get; set; }

        public int ScheduleId { get; set; }

        public int? Schedule2Id { get; set; }

        public int? Schedule3Id { get; set; }

        public int ControllerPosition { get; set; }

        public int CurrentControllerPosition { get; set; }

        public bool UseCard { get; set; }

        public bool CardWithPin { get; set; }

        /// <summary>
        /// Card number parts; the first value given is kept as the card written in the controllers
        /// </summary>
        public int? Card1Part
        {
            get => card1Part;
            set
            {
                // The old value is set by the first non-null assignment and never changes after
                // that. Assigning null first leaves it unset. For example, 12 then 34 gives
                // Card1PartOld 12 and Card1Part 34.
                Card1PartOld = Card1PartOld ?? value;
                card1Part = value;
            }
        }

        public int? Card2Part
        {
            get => card2Part;
            set
            {
                Card2PartOld = Card2PartOld ?? value;
                card2Part = value;
            }
        }

        public int? Card1PartOld { get; private set; }

        public int? Card2PartOld { get; private set; }

        public bool UsePin { get; set; }

        public int? Pin { get; set; }

        public bool UseFingerprint { get; set; }

        public AuthenticationByte Authentication { get; set; }

        public List<EmployeeControllerViewModel> Controllers { get; set; }

        public bool Active { get; set; }

        public bool Employed { get; set; }

        protected override string Validate(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(Name):
                    return Required(Name, Employees.Employee_Name_Error);
                case nameof(Surname):
                    return Required(Surname, Employees.Employee_Surname_Error);
                case nameof(PersonalNumber):
                    // A missing number and a number outside five digits give different errors;
                    // 9999 and 100000 fail, while 10000 and 99999 pass.
                    return PersonalNumber == null ? Employees.Employee_PersonalNumber_Error1
                        : PersonalNumber < 10000 || PersonalNumber > 99999 ? Employees.Employee_PersonalNumber_Error2 : null;
                case nameof(WorkPositionId):
                    // A zero id counts as nothing chosen.
                    return WorkPositionId == 0 ? Employees.Employee_WorkPosition_Error : null;
                case nameof(BusinessUnitId):
                    return BusinessUnitId == 0 ? Employees.Employee_BusinessUnit_Error : null;
                case nameof(ScheduleId):
                    // With no schedule chosen, Error1 is given when the list has schedules to pick
                    // from, and Error2 when it is null or empty.
                    return ScheduleId != 0 ? null
                        : Schedules != null && Schedules.Any() ? Employees.Employee_WorkingSchedule_Error1 : Employees.Employee_WorkingSchedule_Error2;
                case nameof(Card1Part):
                    return UseCard ? Required(Card1Part, Employees.Employee_CardNumber_Error) : null;
                case nameof(Card2Part):
                    return UseCard ? Required(Card2Part, Employees.Employee_CardNumber_Error) : null;
                case nameof(Pin):
                    return UsePin ? Required(Pin, Employees.Employee_Pin_Error) : null;
                case nameof(UseCard):
                    // The check that card, PIN or fingerprint is chosen sits on UseCard, so only
                    // that field shows it.
                    return UseCard || UsePin || UseFingerprint ? null : Employees.Employee_Authentication_Error;
                default:
                    return null;
            }
        }

        /// <summary>
        /// First controller position after <paramref name="afterPosition"/> that no employee holds, up to <paramref name="maxPosition"/>; -1 when all are taken
        /// </summary>
        public static int NextControllerPosition(int maxPosition, int afterPosition)
        {
            using (var db = new WorkingHoursDBContext())
            {
                // The positions in use are read once into a set, so each candidate is checked
                // without another query.
                var used = new HashSet<int>(db.Employees.Select(em => em.ControllerPosition));

                // Candidates run from afterPosition+1 to maxPosition. For example, max 10 and
                // after 7 tries 8, 9 and 10, and gives -1 if all are used. When afterPosition is
                // not below maxPosition, the count is clamped to 0 instead of letting Range throw
                // on a negative count, and the result is -1.
                return Enumerable.Range(afterPosition + 1, Math.Max(0, maxPosition - afterPosition)).Where(p => !used.Contains(p)).DefaultIfEmpty(-1).First();
            }
        }

        /// <summary>
        /// Personal number after the highest one in use (five digits); -1 when none is left
        /// </summary>
        public static int NextPersonalNumber()
        {
            using (var db = new WorkingHoursDBContext())
            {
                // The cast to int? makes Max give null on an empty table instead of throwing, so
                // the first employee gets 10000; a highest number below 10000 is also raised to
                // 10000. For example, 12345 gives 12346, and 99999 gives 100000, which returns -1.
                int next = Math.Max((db.Employees.Max(em => (int?)em.PersonalNumber) ?? 0) + 1, 10000);

                return next <= 99999 ? next : -1;
            }
        }

        /// <summary>
        /// True when an employee already holds the controller position
        /// </summary>
        public static bool CheckControllerPosition(int controllerPosition)
        {
            using (var db = new WorkingHoursDBContext())
            {
                return db.Employees.Any(em => em.ControllerPosition == controllerPosition);
            }
        }
    }
}
