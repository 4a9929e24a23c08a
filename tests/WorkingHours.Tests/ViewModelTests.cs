/*
 * Checks the validation of the form view models based on DataErrorViewModel. Each factory builds a
 * model that passes. Each rule table breaks one rule on a fresh model and names the property whose
 * indexer must then return the given resource message, and AssertRuleBroken runs those tables. The
 * remaining tests build whole models and compare IsValid, covering rules that depend on another
 * field: the schedule type, the interface type, card or PIN use, or whether a user already exists.
 */
using System;
using System.Collections.Generic;
using WorkingHours.Models;
using WorkingHours.Resources;
using WorkingHours.Services;
using WorkingHours.ViewModels;
using Xunit;

namespace WorkingHours.Tests
{
    public class ViewModelTests
    {
        /// <summary>
        /// A minimal valid employee, with one schedule selected from a list of one and card
        /// authentication with both card parts set.
        /// </summary>
        private static EmployeeViewModel ValidEmployee() => new EmployeeViewModel
        {
            Name = "Ana",
            Surname = "Petrova",
            PersonalNumber = 12345,
            WorkPositionId = 1,
            BusinessUnitId = 1,
            Schedules = new List<WorkingSchedule> { new WorkingSchedule { Id = 1 } },
            ScheduleId = 1,
            UseCard = true,
            Card1Part = 10,
            Card2Part = 20
        };

        /// <summary>
        /// A valid controller on the serial interface, so none of the IP or DNS fields are needed.
        /// </summary>
        private static ControllerViewModel ValidController() => new ControllerViewModel
        {
            Name = "Entrance",
            Type = ControllerType.AR721HV3,
            NodeId = 1,
            InterfaceType = ControllerInterfaceType.Serial,
            SerialPort = 3
        };

        /// <summary>
        /// A valid fixed-schedule event dated yesterday, so it is not in the future. TotalHours is
        /// left unset, and the Fixed type does not need it.
        /// </summary>
        private static ChangeEventViewModel ValidEvent() => new ChangeEventViewModel
        {
            Created = DateTime.Now.AddDays(-1),
            EventType = EventType.RegularEntrance,
            ScheduleType = WorkingHourType.Fixed,
            Working = true,
            StartHour = 8,
            StartMinute = 0,
            EndHour = 16,
            EndMinute = 0,
            OffsetEntrance = 5,
            OffsetExit = 5,
            BreakStartHour = 12,
            BreakStartMinute = 0,
            BreakEndHour = 12,
            BreakEndMinute = 30
        };

        /// <summary>
        /// A Name of one space counts as blank. A PersonalNumber of 1234 gives the second number
        /// message, while 12345 passes. A ScheduleId of 0 gives Error1 while schedules exist and
        /// Error2 once the list is empty. Choosing a PIN without a value flags Pin. Turning card
        /// use off with no other method flags UseCard.
        /// </summary>
        public static TheoryData<Action<EmployeeViewModel>, string, string> EmployeeRules => new TheoryData<Action<EmployeeViewModel>, string, string>
        {
            { m => m.Name = " ", nameof(EmployeeViewModel.Name), Employees.Employee_Name_Error },
            { m => m.Surname = null, nameof(EmployeeViewModel.Surname), Employees.Employee_Surname_Error },
            { m => m.PersonalNumber = null, nameof(EmployeeViewModel.PersonalNumber), Employees.Employee_PersonalNumber_Error1 },
            { m => m.PersonalNumber = 1234, nameof(EmployeeViewModel.PersonalNumber), Employees.Employee_PersonalNumber_Error2 },
            { m => m.WorkPositionId = 0, nameof(EmployeeViewModel.WorkPositionId), Employees.Employee_WorkPosition_Error },
            { m => m.BusinessUnitId = 0, nameof(EmployeeViewModel.BusinessUnitId), Employees.Employee_BusinessUnit_Error },
            { m => m.ScheduleId = 0, nameof(EmployeeViewModel.ScheduleId), Employees.Employee_WorkingSchedule_Error1 },
            { m => { m.ScheduleId = 0; m.Schedules.Clear(); }, nameof(EmployeeViewModel.ScheduleId), Employees.Employee_WorkingSchedule_Error2 },
            { m => m.Card1Part = null, nameof(EmployeeViewModel.Card1Part), Employees.Employee_CardNumber_Error },
            { m => m.Card2Part = null, nameof(EmployeeViewModel.Card2Part), Employees.Employee_CardNumber_Error },
            { m => m.UsePin = true, nameof(EmployeeViewModel.Pin), Employees.Employee_Pin_Error },
            { m => m.UseCard = false, nameof(EmployeeViewModel.UseCard), Employees.Employee_Authentication_Error }
        };

        /// <summary>
        /// With the IP interface, the empty address parts and the port are reported. The address
        /// message lands on IpAddress3Part and also on a first part of 256. The DNS interface
        /// reports a missing address and a missing port.
        /// </summary>
        public static TheoryData<Action<ControllerViewModel>, string, string> ControllerRules => new TheoryData<Action<ControllerViewModel>, string, string>
        {
            { m => m.Name = "", nameof(ControllerViewModel.Name), Registers.Controller_Name_Error },
            { m => m.Type = null, nameof(ControllerViewModel.Type), Registers.Controller_Type_Error },
            { m => m.NodeId = null, nameof(ControllerViewModel.NodeId), Registers.Controller_NodeId_Error },
            { m => m.SerialPort = null, nameof(ControllerViewModel.SerialPort), Registers.Controller_SerialPort_Error },
            { m => m.InterfaceType = ControllerInterfaceType.IP, nameof(ControllerViewModel.IpAddress3Part), Registers.Controller_IpAddress_Error },
            { m => { m.InterfaceType = ControllerInterfaceType.IP; m.IpAddress1Part = 256; }, nameof(ControllerViewModel.IpAddress1Part), Registers.Controller_IpAddress_Error },
            { m => m.InterfaceType = ControllerInterfaceType.IP, nameof(ControllerViewModel.IpPort), Registers.Controller_Port_Error },
            { m => m.InterfaceType = ControllerInterfaceType.DNS, nameof(ControllerViewModel.DnsUrl), Registers.Controller_DnsUrl_Error },
            { m => m.InterfaceType = ControllerInterfaceType.DNS, nameof(ControllerViewModel.DnsPort), Registers.Controller_Port_Error }
        };

        /// <summary>
        /// A time one hour ahead gives the second date message. A minute of 60 and an hour of 24
        /// are out of range. TotalHours is required once the type is Flexible or PartlyFlexible.
        /// OffsetEntrance is required for Fixed, and for PartlyFlexible only when UseOffsetEntrance
        /// is set.
        /// </summary>
        public static TheoryData<Action<ChangeEventViewModel>, string, string> EventRules => new TheoryData<Action<ChangeEventViewModel>, string, string>
        {
            { m => m.Created = DateTime.Now.AddHours(1), nameof(ChangeEventViewModel.Created), Events.Event_DateTime_Error2 },
            { m => m.EventType = EventType.NotAssigned, nameof(ChangeEventViewModel.EventType), Events.Event_EventType_Error },
            { m => m.StartHour = null, nameof(ChangeEventViewModel.StartHour), Events.Event_StartHour_Error },
            { m => m.StartMinute = 60, nameof(ChangeEventViewModel.StartMinute), Events.Event_StartMinute_Error },
            { m => m.EndHour = null, nameof(ChangeEventViewModel.EndHour), Events.Event_EndHour_Error },
            { m => m.EndMinute = null, nameof(ChangeEventViewModel.EndMinute), Events.Event_EndMinute_Error },
            { m => m.ScheduleType = WorkingHourType.Flexible, nameof(ChangeEventViewModel.TotalHours), Events.Event_TotalHours_Error },
            { m => m.ScheduleType = WorkingHourType.PartlyFlexible, nameof(ChangeEventViewModel.TotalHours), Events.Event_TotalHours_Error },
            { m => m.OffsetEntrance = null, nameof(ChangeEventViewModel.OffsetEntrance), Events.Event_OffsetEntrance_Error },
            { m => { m.ScheduleType = WorkingHourType.PartlyFlexible; m.OffsetEntrance = null; m.UseOffsetEntrance = true; }, nameof(ChangeEventViewModel.OffsetEntrance), Events.Event_OffsetEntrance_Error },
            { m => m.OffsetExit = null, nameof(ChangeEventViewModel.OffsetExit), Events.Event_OffsetExit_Error },
            { m => m.BreakStartHour = null, nameof(ChangeEventViewModel.BreakStartHour), Events.Event_BreakStartHour_Error },
            { m => m.BreakStartMinute = 60, nameof(ChangeEventViewModel.BreakStartMinute), Events.Event_BreakStartMinute_Error },
            { m => m.BreakEndHour = 24, nameof(ChangeEventViewModel.BreakEndHour), Events.Event_BreakEndHour_Error },
            { m => m.BreakEndMinute = null, nameof(ChangeEventViewModel.BreakEndMinute), Events.Event_BreakEndMinute_Error }
        };

        /// <summary>
        /// Fixed needs a name, working days with hours, a break and both offsets, but no
        /// TotalHours. Flexible needs TotalHours but neither day hours nor a break. PartlyFlexible
        /// needs a break and TotalHours, and needs the entrance offset only when UseOffsetEntrance
        /// is on.
        /// </summary>
        public static TheoryData<WorkingHourType, Action<WorkingScheduleViewModel>, bool> ScheduleRules => new TheoryData<WorkingHourType, Action<WorkingScheduleViewModel>, bool>
        {
            { WorkingHourType.Fixed, m => m.Name = " ", false },
            { WorkingHourType.Fixed, m => m.Monday = new WorkingDayViewModel { Working = true }, false },
            { WorkingHourType.Flexible, m => m.Monday = new WorkingDayViewModel { Working = true }, true },
            { WorkingHourType.Fixed, m => m.BreakStartHour = null, false },
            { WorkingHourType.PartlyFlexible, m => m.BreakEndMinute = null, false },
            { WorkingHourType.Flexible, m => m.BreakStartHour = null, true },
            { WorkingHourType.Fixed, m => m.TotalHours = null, true },
            { WorkingHourType.PartlyFlexible, m => m.TotalHours = null, false },
            { WorkingHourType.Flexible, m => m.TotalHours = null, false },
            { WorkingHourType.Fixed, m => m.OffsetEntrance = null, false },
            { WorkingHourType.Fixed, m => m.OffsetExit = null, false },
            { WorkingHourType.PartlyFlexible, m => { m.OffsetEntrance = null; m.OffsetExit = null; }, true },
            { WorkingHourType.PartlyFlexible, m => { m.OffsetEntrance = null; m.UseOffsetEntrance = true; }, false }
        };

        [Fact]
        public void FormsWithTheirRequiredFieldsAreValid()
        {
            Assert.True(ValidEmployee().IsValid);
            Assert.True(ValidController().IsValid);
            Assert.True(ValidEvent().IsValid);
        }

        [Theory]
        [MemberData(nameof(EmployeeRules))]
        public void EmployeeBreakingARuleShowsItsError(Action<EmployeeViewModel> breakRule, string property, string error)
        {
            AssertRuleBroken(ValidEmployee(), breakRule, property, error);
        }

        [Fact]
        public void EmployeeWithoutCardUseNeedsNoCardNumber()
        {
            // With card use off and a PIN given, the null card parts are not checked.
            var model = ValidEmployee();
            model.UseCard = false;
            model.UsePin = true;
            model.Pin = 1234;
            model.Card1Part = null;
            model.Card2Part = null;

            Assert.True(model.IsValid);
        }

        [Theory]
        [MemberData(nameof(ControllerRules))]
        public void ControllerBreakingARuleOfItsInterfaceShowsItsError(Action<ControllerViewModel> breakRule, string property, string error)
        {
            AssertRuleBroken(ValidController(), breakRule, property, error);
        }

        [Fact]
        public void ControllerInterfaceChoiceNotifiesTheFormPanels()
        {
            var model = ValidController();
            var changed = new List<string>();
            // Records every PropertyChanged name. Switching to DNS must raise exactly one
            // notification, for InterfaceType itself.
            model.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            model.InterfaceType = ControllerInterfaceType.DNS;

            Assert.Equal(new[] { nameof(ControllerViewModel.InterfaceType) }, changed);
        }

        [Theory]
        [MemberData(nameof(EventRules))]
        public void ChangedEventBreakingARuleOfItsScheduleShowsItsError(Action<ChangeEventViewModel> breakRule, string property, string error)
        {
            AssertRuleBroken(ValidEvent(), breakRule, property, error);
        }

        [Fact]
        public void NewEventNeedsAnEmployee()
        {
            // A Flexible event with TotalHours needs no start, end, offset or break values. An
            // EmployeeId of 0 then counts as no employee.
            var model = new NewEventViewModel { EmployeeId = 1, Created = DateTime.Now.AddDays(-1), EventType = EventType.RegularExit, ScheduleType = WorkingHourType.Flexible, TotalHours = 8 };

            Assert.True(model.IsValid);
            AssertRuleBroken(model, m => m.EmployeeId = 0, nameof(NewEventViewModel.EmployeeId), Events.Event_Employee_Error);
        }

        /// <summary>
        /// A missing MinimumTimeBetweenEvents and a value of 256 are refused, while 10 passes.
        /// NumberOfDaysForOldEvents may be null while deletion is off, and 31 is accepted with
        /// deletion on. The row with deletion on, no day count and a start hour of 23 is refused.
        /// </summary>
        [Theory]
        [InlineData(null, 0, false, null, false)]
        [InlineData(256, 0, false, null, false)]
        [InlineData(10, 23, true, null, false)]
        [InlineData(10, 22, false, null, true)]
        [InlineData(10, 22, true, 31, true)]
        public void OtherSettingsNeedEveryValueUpToItsMaximum(int? minimumTime, int? nightStartHour, bool deleteOldEvents, int? days, bool valid)
        {
            var model = new OtherSettingsViewModel
            {
                MinimumTimeBetweenEvents = minimumTime,
                NightTimeStartHour = nightStartHour,
                NightTimeStartMinute = 0,
                NightTimeEndHour = 6,
                NightTimeEndMinute = 0,
                EnableDeletingEvents = deleteOldEvents,
                NumberOfDaysForOldEvents = days
            };

            Assert.Equal(valid, model.IsValid);
        }

        /// <summary>
        /// A username and a level are required, and a blank name counts as missing. A new user,
        /// with UsernameReadOnly false, must give a password. An existing user may leave both
        /// password fields empty, but a password that differs from its confirmation still fails.
        /// </summary>
        [Theory]
        [InlineData(false, "ana", UserLevel.User, "secret", "secret", true)]
        [InlineData(true, "ana", UserLevel.User, null, null, true)]
        [InlineData(false, "ana", UserLevel.User, null, null, false)]
        [InlineData(false, " ", UserLevel.User, "secret", "secret", false)]
        [InlineData(false, "ana", null, "secret", "secret", false)]
        [InlineData(true, "ana", UserLevel.User, "secret", "other", false)]
        public void UserNeedsANameALevelAndAConfirmedPasswordWhenNew(bool existing, string username, UserLevel? level, string password, string confirmPassword, bool valid)
        {
            var model = new UserViewModel { UsernameReadOnly = existing, Username = username, Level = level, Password = password, ConfirmPassword = confirmPassword };

            Assert.Equal(valid, model.IsValid);
        }

        [Theory]
        [MemberData(nameof(ScheduleRules))]
        public void WorkingScheduleNeedsTheValuesReadForItsType(WorkingHourType type, Action<WorkingScheduleViewModel> removeValue, bool valid)
        {
            // The same day object fills Monday to Friday, so a row that replaces Monday leaves the
            // other four days untouched.
            var day = new WorkingDayViewModel { Working = true, StartHour = 8, StartMinute = 0, EndHour = 16, EndMinute = 0 };
            var model = new WorkingScheduleViewModel
            {
                Name = "Morning",
                Type = type,
                TotalHours = 8,
                OffsetEntrance = 5,
                OffsetExit = 5,
                BreakStartHour = 12,
                BreakStartMinute = 0,
                BreakEndHour = 12,
                BreakEndMinute = 30,
                Monday = day,
                Tuesday = day,
                Wednesday = day,
                Thursday = day,
                Friday = day,
                Saturday = new WorkingDayViewModel { Working = false },
                Sunday = new WorkingDayViewModel { Working = false }
            };

            removeValue(model);

            Assert.Equal(valid, model.IsValid);
        }

        private static void AssertRuleBroken<T>(T model, Action<T> breakRule, string property, string error) where T : DataErrorViewModel
        {
            // The property must have no error before the change, so the message checked afterwards
            // comes from breakRule alone.
            Assert.Null(model[property]);
            breakRule(model);
            // A missing resource string would be null and would equal the indexer's null for a
            // valid property, which would let the check pass. This guard stops that from
            // happening.
            Assert.NotNull(error);
            Assert.Equal(error, model[property]);
            // A property error must also make the whole model invalid.
            Assert.False(model.IsValid);
        }
    }
}
