/*
 * Pins EventService's schedule arithmetic to the one Monday schedule that At builds. It covers
 * early and late regular entrances and exits, whether a time falls in the break, which day a
 * DayOfWeek selects, the error of the private GetClosestSchedule when there is no last event, and
 * the count of night minutes. Only the night test touches shared state, the static AppSettings
 * bounds.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using WorkingHours.Models;
using WorkingHours.Services;
using WorkingHours.ViewModels;
using Xunit;

namespace WorkingHours.Tests
{
    public class EventServiceTests
    {
        // Monday; working 08:00-16:00 with 15 minutes of offset, break 12:00-12:30
        private static Event At(string time)
        {
            return new Event
            {
                Created = DateTime.Parse("2024-03-04 " + time),
                WorkingSchedule = new EventWorkingSchedule
                {
                    StartHour = 8, StartMinute = 0, EndHour = 16, EndMinute = 0,
                    OffsetEntrance = 15, OffsetExit = 15,
                    BreakStartHour = 12, BreakStartMinute = 0, BreakEndHour = 12, BreakEndMinute = 30
                }
            };
        }

        /// <summary>
        /// With a fixed schedule, only arrivals before 07:45 count as early, so 07:50 is not early;
        /// without the flag, 07:50 is early. LateRegularEntrance takes no flag, and 08:10 is late
        /// even though it lies inside the 15 minutes.
        /// </summary>
        [Theory]
        [InlineData("07:30", true, true, false)]
        [InlineData("07:50", true, false, false)]
        [InlineData("07:50", false, true, false)]
        [InlineData("08:10", false, false, true)]
        public void RegularEntranceIsEarlyOrLate(string time, bool isFixed, bool early, bool late)
        {
            Assert.Equal(early, EventService.EarlyRegularEntrance(At(time), isFixed));
            Assert.Equal(late, EventService.LateRegularEntrance(At(time)));
        }

        /// <summary>
        /// 15:00 is early. For lateness, a fixed schedule lets 16:10 pass because the limit is
        /// 16:15, but not 16:20, while a non-fixed schedule marks 16:10 late.
        /// </summary>
        [Theory]
        [InlineData("15:00", true, true, false)]
        [InlineData("16:10", true, false, false)]
        [InlineData("16:20", true, false, true)]
        [InlineData("16:10", false, false, true)]
        public void RegularExitIsEarlyOrLate(string time, bool isFixed, bool early, bool late)
        {
            Assert.Equal(early, EventService.EarlyRegularExit(At(time)));
            Assert.Equal(late, EventService.LateRegularExit(At(time), isFixed));
        }

        /// <summary>
        /// The break start of 12:00 itself counts as outside the break, as does 13:00, which is
        /// after the 12:30 end.
        /// </summary>
        [Theory]
        [InlineData("12:10", true)]
        [InlineData("12:00", false)]
        [InlineData("13:00", false)]
        public void IsInBreakTime(string time, bool inBreak)
        {
            Assert.Equal(inBreak, EventService.IsInBreakTime(At(time)));
        }

        [Fact]
        public void GetWeekDayTakesTheScheduleOfThatDay()
        {
            var schedule = new WorkingSchedule
            {
                Sunday = new WorkingDay(), Monday = new WorkingDay(), Tuesday = new WorkingDay(), Wednesday = new WorkingDay(),
                Thursday = new WorkingDay(), Friday = new WorkingDay(), Saturday = new WorkingDay()
            };
            // The days are listed in DayOfWeek order with Sunday as 0, so the enum's integer value
            // indexes the expected day. Assert.Same compares instances, which works because each
            // day is a separate object.
            var days = new[] { schedule.Sunday, schedule.Monday, schedule.Tuesday, schedule.Wednesday, schedule.Thursday, schedule.Friday, schedule.Saturday };

            foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
            {
                Assert.Same(days[(int)day], EventService.GetWeekDay(day, schedule));
            }
        }

        [Fact]
        public void GetClosestScheduleRethrowsItsOwnErrorWhenThereIsNoLastEvent()
        {
            // The method is private and static, so it is found by reflection and invoked with a
            // null target.
            var method = typeof(EventService).GetMethod("GetClosestSchedule", BindingFlags.NonPublic | BindingFlags.Static);
            var schedules = new List<WorkingSchedule> { new WorkingSchedule { BreakStartHour = 12, BreakEndHour = 13 } };
            var pause = new ParsedEventViewModel { Created = DateTime.Parse("2024-03-04 12:10"), Type = EventType.PauseEntrance };

            // Reflection wraps whatever the method throws in TargetInvocationException. The inner
            // exception must therefore be InvalidOperationException for a pause entrance at 12:10,
            // inside the 12-13 break, with the last three arguments null.
            var error = Assert.Throws<TargetInvocationException>(() => method.Invoke(null, new object[] { schedules, pause, null, null, null }));
            Assert.IsType<InvalidOperationException>(error.InnerException);
        }

        [Theory]
        [InlineData("21:00", "07:00", 480)]
        [InlineData("23:00", "07:00", 420)]
        [InlineData("20:00", "01:00", 180)]
        [InlineData("23:00", "05:00", 360)]
        [InlineData("08:00", "16:00", 0)]
        public void CalculateNightTimeCountsTheMinutesInTheNight(string entrance, string exit, double minutes)
        {
            // With the night set to 22:00-06:00, 21:00-07:00 covers it fully for 480 minutes.
            // 20:00-01:00 crosses midnight and counts 22:00-01:00, which is 180. 08:00-16:00 gives
            // 0.
            AppSettings.nightTimeStart = new TimeSpan(22, 0, 0);
            AppSettings.nightTimeEnd = new TimeSpan(6, 0, 0);

            Assert.Equal(minutes, EventService.CalculateNightTime(TimeSpan.Parse(entrance), TimeSpan.Parse(exit)));
        }
    }
}
