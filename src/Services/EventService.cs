/*
 * Turns parsed controller readings into stored attendance events and grades each stored event
 * against the working schedule copied onto it. NewEvent finds the employee by controller position
 * and answers rejected readings without saving them. Otherwise it picks one of up to three
 * schedules and snapshots that schedule's settings and the weekday's hours into the event.
 * FixEventType then decides from the employee's earlier events whether the reading is an entrance
 * or an exit. After saving, NewEvent retypes every later event through FixFutureEventsType and
 * grades the new one with CheckEvent, which opens its own context and so needs the row already
 * saved. The time-window helpers all rest on IsBetweenEvents, which compares times of day only and
 * treats a window whose start is after its end as crossing midnight.
 */
using WorkingHours.DAL;
using WorkingHours.Models;
using WorkingHours.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text;

namespace WorkingHours.Services
{
    public static class EventService
    {
        /// <summary>
        /// Shared by the whole class; each catch block here logs the method name, the current user
        /// name and the inputs through it before rethrowing.
        /// </summary>
        private static readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger("EventService"));

        #region Active

        /// <summary>
        /// Grades a stored event and returns a notice text with a validity level; it does not
        /// change the event. The checks depend on the schedule type in the event's own schedule
        /// snapshot and on the employee's immediately preceding non-removed event. Several checks
        /// may match in turn and each overwrites notice and validity, so the last matching check
        /// decides the result, and a non-working day overrides everything at the end.
        /// </summary>
        public static CheckEventViewModel CheckEvent(long eventId)
        {
            try
            {
                // A fresh context per call, so the event must already be saved by the caller;
                // NewEvent calls this only after SaveChanges.
                using (var ctx = new WorkingHoursDBContext())
                {
                    // With no matching rule the result stays Good with an empty notice, which is
                    // what a properly paired entrance inside its hours gets.
                    var notice = "";
                    EventValidityType validity = EventValidityType.Good;

                    // Include loads the schedule snapshot copied onto the event when it was
                    // recorded; every check below reads hours, offsets and break limits from it
                    // rather than from the employee's current schedule. An id with no row leaves
                    // this null, the code below then throws, and the catch logs the id and
                    // rethrows.
                    var eventToCheck = ctx.Events.Include(ev => ev.WorkingSchedule).FirstOrDefault(ev => ev.Id == eventId);

                    // The immediately preceding event: same employee, not flagged Removed, created
                    // strictly earlier. Null when this is the employee's first event, which the
                    // entrance rules treat like following an exit.
                    var previousEvent = ctx.Events
                        .Where(ev => ev.Removed == false && ev.EmployeeId == eventToCheck.EmployeeId && ev.Created < eventToCheck.Created && ev.Id != eventToCheck.Id)
                        .OrderByDescending(ev => ev.Created)
                        .FirstOrDefault();

                    // False when the weekday snapshot says the employee does not work that day. It
                    // suppresses the working-hour checks below and forces the final NotWorkingDay
                    // warning. Break-time checks still run regardless of it.
                    bool working = eventToCheck.WorkingSchedule.Working;

                    var scheduleType = eventToCheck.WorkingSchedule.Type;

                    // Fixed checks both early and late arrival and departure. PartlyFlexible
                    // checks early arrival, late departure and an optional lateness tolerance.
                    // Flexible checks only break returns.
                    switch (scheduleType)
                    {
                        case WorkingHourType.Fixed:
                            #region Fixed

                            // An event type not listed here, such as NotAssigned, gets no
                            // fixed-schedule checks.
                            switch (eventToCheck.Type)
                            {
                                case EventType.RegularEntrance:
                                    // A first event, or one following a regular exit, is a
                                    // properly opening entrance, so only its timing is graded.
                                    if (previousEvent == null || previousEvent.Type == EventType.RegularExit)
                                    {
                                        // With isFixed true the entrance time is moved forward by
                                        // OffsetEntrance before the window test, so arriving up to
                                        // that many minutes before the start still counts as
                                        // inside the working window.
                                        if (working && EventService.EarlyRegularEntrance(eventToCheck, true))
                                        {
                                            notice = Resources.Events.Event_Notice_OutsideWorkTime;
                                            validity = EventValidityType.Warning;
                                        }
                                        // Runs after the early check, so if both fire, the
                                        // late-entrance notice is the one kept. Arriving exactly
                                        // at the start is not late, because the test excludes the
                                        // window borders.
                                        if (working && EventService.LateRegularEntrance(eventToCheck))
                                        {
                                            notice = Resources.Events.Event_Notice_LateRegularEntrance;
                                            validity = EventValidityType.Warning;
                                        }
                                    }
                                    else if (previousEvent.Type == EventType.RegularEntrance)
                                    {
                                        // Two regular entrances in a row: the earlier shift was
                                        // never closed.
                                        notice = Resources.Events.Event_Notice_RegularEntranceNoExit;
                                        validity = EventValidityType.Error;
                                    }
                                    else
                                    {
                                        // The previous event is some other type, such as a pause,
                                        // official or private event, so it alone cannot tell
                                        // whether the employee is in. This branch looks at the
                                        // latest regular entrance and exit before this event
                                        // instead.
                                        var lastRegularEntrance1 = ctx.Events
                                            .Where(ev => ev.Removed == false && ev.EmployeeId == eventToCheck.EmployeeId && ev.Type == EventType.RegularEntrance && ev.Created < eventToCheck.Created && ev.Id != eventToCheck.Id)
                                            .OrderByDescending(ev => ev.Created)
                                            .FirstOrDefault();
                                        var lastRegularExit1 = ctx.Events
                                            .Where(ev => ev.Removed == false && ev.EmployeeId == eventToCheck.EmployeeId && ev.Type == EventType.RegularExit && ev.Created < eventToCheck.Created && ev.Id != eventToCheck.Id)
                                            .OrderByDescending(ev => ev.Created)
                                            .FirstOrDefault();

                                        // Still in when a regular entrance exists and is later
                                        // than the last regular exit, or when there is no exit.
                                        // Example: regular entrance 08:00, official exit 10:00,
                                        // official entrance 11:00, then this regular entrance at
                                        // 12:00. The 08:00 entrance has no later regular exit, so
                                        // this is an Error. Equal timestamps count as out.
                                        if (lastRegularEntrance1 != null &&
                                            (lastRegularExit1 == null || lastRegularEntrance1.Created.CompareTo(lastRegularExit1.Created) > 0))
                                        {
                                            notice = Resources.Events.Event_Notice_RegularEntranceNoExit;
                                            validity = EventValidityType.Error;
                                        }
                                        else
                                        {
                                            // Otherwise the employee was out, so the entrance is
                                            // graded on timing exactly as in the first branch.
                                            if (working && EventService.EarlyRegularEntrance(eventToCheck, true))
                                            {
                                                notice = Resources.Events.Event_Notice_OutsideWorkTime;
                                                validity = EventValidityType.Warning;
                                            }
                                            if (working && EventService.LateRegularEntrance(eventToCheck))
                                            {
                                                notice = Resources.Events.Event_Notice_LateRegularEntrance;
                                                validity = EventValidityType.Warning;
                                            }
                                        }
                                    }
                                    break;

                                case EventType.RegularExit:
                                    // An exit with no event before it has no entrance to close.
                                    if (previousEvent == null)
                                    {
                                        notice = Resources.Events.Event_Notice_RegularExitNoEntrance;
                                        validity = EventValidityType.Error;
                                    }
                                    else if (previousEvent.Type == EventType.RegularEntrance)
                                    {
                                        // With isFixed true the exit time is moved back by
                                        // OffsetExit, so leaving up to that many minutes after the
                                        // end still counts as inside the working window.
                                        if (working && EventService.LateRegularExit(eventToCheck, true))
                                        {
                                            notice = Resources.Events.Event_Notice_OutsideWorkTime;
                                            validity = EventValidityType.Warning;
                                        }
                                        // Runs last, so leaving strictly inside the window, before
                                        // the end, replaces any out-of-hours notice with the
                                        // early-exit one.
                                        if (working && EventService.EarlyRegularExit(eventToCheck))
                                        {
                                            notice = Resources.Events.Event_Notice_EarlyRegularExit;
                                            validity = EventValidityType.Warning;
                                        }
                                    }
                                    else if (previousEvent.Type == EventType.RegularExit)
                                    {
                                        // Two regular exits in a row.
                                        notice = Resources.Events.Event_Notice_RegularExitNoEntrance;
                                        validity = EventValidityType.Error;
                                    }
                                    else
                                    {
                                        // The previous event is some other type, so whether the
                                        // employee is in is decided from the latest regular
                                        // entrance and exit.
                                        var lastRegularEntrance2 = ctx.Events
                                            .Where(ev => ev.Removed == false && ev.EmployeeId == eventToCheck.EmployeeId && ev.Type == EventType.RegularEntrance && ev.Created < eventToCheck.Created && ev.Id != eventToCheck.Id)
                                            .OrderByDescending(ev => ev.Created)
                                            .FirstOrDefault();
                                        var lastRegularExit2 = ctx.Events
                                            .Where(ev => ev.Removed == false && ev.EmployeeId == eventToCheck.EmployeeId && ev.Type == EventType.RegularExit && ev.Created < eventToCheck.Created && ev.Id != eventToCheck.Id)
                                            .OrderByDescending(ev => ev.Created)
                                            .FirstOrDefault();

                                        // Already out when the latest regular exit is later than
                                        // the latest regular entrance, or when there is an exit
                                        // and no entrance. When neither exists, the exit is graded
                                        // on timing instead.
                                        if (lastRegularExit2 != null &&
                                            (lastRegularEntrance2 == null || lastRegularExit2.Created.CompareTo(lastRegularEntrance2.Created) > 0))
                                        {
                                            notice = Resources.Events.Event_Notice_RegularExitNoEntrance;
                                            validity = EventValidityType.Error;
                                        }
                                        else
                                        {
                                            // The employee is in, so timing is graded as in the
                                            // branch where a regular entrance came just before.
                                            if (working && EventService.LateRegularExit(eventToCheck, true))
                                            {
                                                notice = Resources.Events.Event_Notice_OutsideWorkTime;
                                                validity = EventValidityType.Warning;
                                            }
                                            if (working && EventService.EarlyRegularExit(eventToCheck))
                                            {
                                                notice = Resources.Events.Event_Notice_EarlyRegularExit;
                                                validity = EventValidityType.Warning;
                                            }
                                        }
                                    }
                                    break;

                                case EventType.PauseEntrance:
                                    // A PauseEntrance is the return from a break and should follow
                                    // the PauseExit that started it. Anything else, including no
                                    // previous event, is only a warning.
                                    if (previousEvent == null || previousEvent.Type != EventType.PauseExit)
                                    {
                                        notice = Resources.Events.Event_Notice_NoBreakExit;
                                        validity = EventValidityType.Warning;
                                    }
                                    // Uses the exclusive break window from the snapshot, so a
                                    // return exactly at the break end is reported as outside. It
                                    // overwrites the missing-break-exit notice when both apply.
                                    // All four break hour and minute fields must be set, since
                                    // IsInBreakTime reads their Value.
                                    if (!EventService.IsInBreakTime(eventToCheck))
                                    {
                                        notice = Resources.Events.Event_Notice_OutsideBreakTime;
                                        validity = EventValidityType.Warning;
                                    }

                                    if (previousEvent != null && previousEvent.Type == EventType.PauseExit)
                                    {
                                        // Break length in minutes, from the PauseExit to this
                                        // return. Example: out at 12:00 and back at 12:45 gives
                                        // 45; with BreakTotal 30 this is TooMuchBreak.
                                        var breakTotal = (eventToCheck.Created.Subtract(previousEvent.Created)).TotalMinutes;
                                        // A null BreakTotal means no limit: the lifted comparison
                                        // with null is false, and the explicit null test agrees.
                                        if (breakTotal > eventToCheck.WorkingSchedule.BreakTotal && eventToCheck.WorkingSchedule.BreakTotal != null)
                                        {
                                            notice = Resources.Events.Event_Notice_TooMuchBreak;
                                            validity = EventValidityType.Warning;
                                        }
                                    }
                                    break;

                                case EventType.PauseExit:
                                    // A break start is graded only on whether it falls strictly
                                    // inside the break window; its pairing is not checked.
                                    if (!EventService.IsInBreakTime(eventToCheck))
                                    {
                                        notice = Resources.Events.Event_Notice_OutsideBreakTime;
                                        validity = EventValidityType.Warning;
                                    }
                                    break;
                            }
                            #endregion
                            break;

                        // Like Fixed, but the entrance and exit windows are tested without
                        // offsets, early exit is never flagged, and lateness is flagged only past
                        // an optional tolerance.
                        case WorkingHourType.PartlyFlexible:
                            #region PartlyFlexible

                            switch (eventToCheck.Type)
                            {
                                case EventType.RegularEntrance:
                                    if (previousEvent == null || previousEvent.Type == EventType.RegularExit)
                                    {
                                        // With isFixed false the raw entrance time must lie inside
                                        // the inclusive start–end window, with no OffsetEntrance
                                        // allowance.
                                        if (working && EventService.EarlyRegularEntrance(eventToCheck, false))
                                        {
                                            notice = Resources.Events.Event_Notice_OutsideWorkTime;
                                            validity = EventValidityType.Warning;
                                        }
                                        // Lateness is checked only when all four hold: the licence
                                        // flag is on, the snapshot enables UseOffsetEntrance, the
                                        // day is a working day and the entrance is strictly after
                                        // the start. Without all of them a late arrival gets no
                                        // notice.
                                        if (AppLicenceService.hasOffsetEntrancePartlyFlexible && working && eventToCheck.WorkingSchedule.UseOffsetEntrance && EventService.LateRegularEntrance(eventToCheck))
                                        {
                                            // Minutes past the start hour are compared with the
                                            // OffsetEntrance tolerance. Example: start 08:00 and
                                            // OffsetEntrance 30. Arriving 08:20 gives 20 and
                                            // passes; arriving 08:45 gives 45 and is flagged late.
                                            if (eventToCheck.Created.TimeOfDay.Subtract(new TimeSpan(eventToCheck.WorkingSchedule.StartHour.Value, eventToCheck.WorkingSchedule.StartMinute.Value, 0)).TotalMinutes > eventToCheck.WorkingSchedule.OffsetEntrance.Value)
                                            {
                                                notice = Resources.Events.Event_Notice_LateRegularEntrance;
                                                validity = EventValidityType.Warning;
                                            }
                                        }
                                    }
                                    else if (previousEvent.Type == EventType.RegularEntrance)
                                    {
                                        notice = Resources.Events.Event_Notice_RegularEntranceNoExit;
                                        validity = EventValidityType.Error;
                                    }
                                    else
                                    {
                                        // The same in-or-out lookup as in the fixed branch.
                                        var lastRegularEntrance3 = ctx.Events
                                            .Where(ev => ev.Removed == false && ev.EmployeeId == eventToCheck.EmployeeId && ev.Type == EventType.RegularEntrance && ev.Created < eventToCheck.Created && ev.Id != eventToCheck.Id)
                                            .OrderByDescending(ev => ev.Created)
                                            .FirstOrDefault();
                                        var lastRegularExit3 = ctx.Events
                                            .Where(ev => ev.Removed == false && ev.EmployeeId == eventToCheck.EmployeeId && ev.Type == EventType.RegularExit && ev.Created < eventToCheck.Created && ev.Id != eventToCheck.Id)
                                            .OrderByDescending(ev => ev.Created)
                                            .FirstOrDefault();

                                        if (lastRegularEntrance3 != null &&
                                            (lastRegularExit3 == null || lastRegularEntrance3.Created.CompareTo(lastRegularExit3.Created) > 0))
                                        {
                                            notice = Resources.Events.Event_Notice_RegularEntranceNoExit;
                                            validity = EventValidityType.Error;
                                        }
                                        else
                                        {
                                            // The employee was out, so the entrance is graded as
                                            // in the first PartlyFlexible branch, tolerance
                                            // included.
                                            if (working && EventService.EarlyRegularEntrance(eventToCheck, false))
                                            {
                                                notice = Resources.Events.Event_Notice_OutsideWorkTime;
                                                validity = EventValidityType.Warning;
                                            }
                                            if (AppLicenceService.hasOffsetEntrancePartlyFlexible && working && eventToCheck.WorkingSchedule.UseOffsetEntrance && EventService.LateRegularEntrance(eventToCheck))
                                            {
                                                if (eventToCheck.Created.TimeOfDay.Subtract(new TimeSpan(eventToCheck.WorkingSchedule.StartHour.Value, eventToCheck.WorkingSchedule.StartMinute.Value, 0)).TotalMinutes > eventToCheck.WorkingSchedule.OffsetEntrance.Value)
                                                {
                                                    notice = Resources.Events.Event_Notice_LateRegularEntrance;
                                                    validity = EventValidityType.Warning;
                                                }
                                            }
                                        }
                                    }
                                    break;

                                case EventType.RegularExit:
                                    if (previousEvent == null)
                                    {
                                        notice = Resources.Events.Event_Notice_RegularExitNoEntrance;
                                        validity = EventValidityType.Error;
                                    }
                                    else if (previousEvent.Type == EventType.RegularEntrance)
                                    {
                                        // Only leaving outside the raw inclusive window is
                                        // flagged. Leaving before the end is not a warning under
                                        // this schedule type.
                                        if (working && EventService.LateRegularExit(eventToCheck, false))
                                        {
                                            notice = Resources.Events.Event_Notice_OutsideWorkTime;
                                            validity = EventValidityType.Warning;
                                        }
                                    }
                                    else if (previousEvent.Type == EventType.RegularExit)
                                    {
                                        notice = Resources.Events.Event_Notice_RegularExitNoEntrance;
                                        validity = EventValidityType.Error;
                                    }
                                    else
                                    {
                                        var lastRegularEntrance4 = ctx.Events
                                            .Where(ev => ev.Removed == false && ev.EmployeeId == eventToCheck.EmployeeId && ev.Type == EventType.RegularEntrance && ev.Created < eventToCheck.Created && ev.Id != eventToCheck.Id)
                                            .OrderByDescending(ev => ev.Created)
                                            .FirstOrDefault();
                                        var lastRegularExit4 = ctx.Events
                                            .Where(ev => ev.Removed == false && ev.EmployeeId == eventToCheck.EmployeeId && ev.Type == EventType.RegularExit && ev.Created < eventToCheck.Created && ev.Id != eventToCheck.Id)
                                            .OrderByDescending(ev => ev.Created)
                                            .FirstOrDefault();

                                        // Already out when the latest regular exit is newer than
                                        // the latest regular entrance, or when there is an exit
                                        // and no entrance.
                                        if (lastRegularExit4 != null &&
                                            (lastRegularEntrance4 == null || lastRegularExit4.Created.CompareTo(lastRegularEntrance4.Created) > 0))
                                        {
                                            notice = Resources.Events.Event_Notice_RegularExitNoEntrance;
                                            validity = EventValidityType.Error;
                                        }
                                        else
                                        {
                                            if (working && EventService.LateRegularExit(eventToCheck, false))
                                            {
                                                notice = Resources.Events.Event_Notice_OutsideWorkTime;
                                                validity = EventValidityType.Warning;
                                            }
                                        }
                                    }
                                    break;

                                case EventType.PauseEntrance:
                                    // Break pairing and break window are checked as under Fixed;
                                    // only the length limit below differs.
                                    if (previousEvent == null || previousEvent.Type != EventType.PauseExit)
                                    {
                                        notice = Resources.Events.Event_Notice_NoBreakExit;
                                        validity = EventValidityType.Warning;
                                    }
                                    if (!EventService.IsInBreakTime(eventToCheck))
                                    {
                                        notice = Resources.Events.Event_Notice_OutsideBreakTime;
                                        validity = EventValidityType.Warning;
                                    }

                                    if (previousEvent != null && previousEvent.Type == EventType.PauseExit)
                                    {
                                        var breakTotal = (eventToCheck.Created.Subtract(previousEvent.Created)).TotalMinutes;
                                        // The limit is BreakTotalMax when set, otherwise
                                        // BreakTotal; with neither set, no break is too long.
                                        // Example: BreakTotal 30 and BreakTotalMax 60 let a
                                        // 45-minute break pass.
                                        if (breakTotal > (eventToCheck.WorkingSchedule.BreakTotalMax != null ? eventToCheck.WorkingSchedule.BreakTotalMax : eventToCheck.WorkingSchedule.BreakTotal) &&
                                            (eventToCheck.WorkingSchedule.BreakTotalMax != null || eventToCheck.WorkingSchedule.BreakTotal != null))
                                        {
                                            notice = Resources.Events.Event_Notice_TooMuchBreak;
                                            validity = EventValidityType.Warning;
                                        }
                                    }
                                    break;

                                case EventType.PauseExit:
                                    // As under Fixed, a break start is graded only against the
                                    // exclusive break window.
                                    if (!EventService.IsInBreakTime(eventToCheck))
                                    {
                                        notice = Resources.Events.Event_Notice_OutsideBreakTime;
                                        validity = EventValidityType.Warning;
                                    }
                                    break;
                            }
                            #endregion
                            break;

                        case WorkingHourType.Flexible:
                            #region Flexible

                            // Only break returns are graded, on pairing with a PauseExit and on
                            // length against BreakTotal. There is no break-window test, so break
                            // hours need not be configured. Entrances and exits get no notice
                            // except the non-working-day warning.
                            if (eventToCheck.Type == EventType.PauseEntrance)
                            {
                                if (previousEvent == null || previousEvent.Type != EventType.PauseExit)
                                {
                                    notice = Resources.Events.Event_Notice_NoBreakExit;
                                    validity = EventValidityType.Warning;
                                }

                                if (previousEvent != null && previousEvent.Type == EventType.PauseExit)
                                {
                                    var breakTotal = (eventToCheck.Created.Subtract(previousEvent.Created)).TotalMinutes;
                                    if (breakTotal > eventToCheck.WorkingSchedule.BreakTotal && eventToCheck.WorkingSchedule.BreakTotal != null)
                                    {
                                        notice = Resources.Events.Event_Notice_TooMuchBreak;
                                        validity = EventValidityType.Warning;
                                    }
                                }
                            }
                            #endregion
                            break;
                    }

                    // Applied last, so on a non-working day every earlier notice, including an
                    // Error, is replaced by this warning.
                    if (!working)
                    {
                        notice = Resources.Events.Event_Notice_NotWorkingDay;
                        validity = EventValidityType.Warning;
                    }

                    // The ?. operators keep a null previous event, the employee's first, from
                    // throwing while the message is built.
                    log.Debug("CheckEventViewModel", UserService.username, "Event to check:" + eventToCheck?.ToString() + ";Previous event:" + previousEvent?.ToString(), "Success");
                    return new CheckEventViewModel { Notice = notice, EventValidity = validity };
                }
            }
            catch (Exception ex)
            {
                // Any failure, including an id with no event, is logged with the id and rethrown
                // to the caller.
                log.Error("CheckEventViewModel", UserService.username, string.Format("Event id:{0}", eventId), "", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Handles one parsed reading. Rejected readings get an unsaved view model. Readings
        /// dropped as a debounce get null, so callers must handle a null return. Every other
        /// reading is saved as a typed Event, the employee's later events are retyped, and the
        /// graded result is returned.
        /// </summary>
        public static EventViewModel NewEvent(ParsedEventViewModel parsedEvent)
        {
            try
            {
                using (var ctx = new WorkingHoursDBContext())
                {
                    // The employee is found by matching the reading's User value against
                    // ControllerPosition; the first match is taken.
                    var employee = ctx.Employees.FirstOrDefault(em => em.ControllerPosition == parsedEvent.User);
                    // Unknown employee: reported as an Error with Type NotAssigned and no Id, and
                    // nothing is saved.
                    if (employee == null)
                    {
                        var eventToReturn = new EventViewModel()
                        {
                            Created = parsedEvent.Created,
                            Employee = "",
                            Controller = parsedEvent.Controller,
                            Card1Part = parsedEvent.Card1Part,
                            Card2Part = parsedEvent.Card2Part,
                            Type = EventType.NotAssigned,
                            EventValidity = EventValidityType.Error,
                            Notice = Resources.Events.Event_Notice_UnknownEmployee,
                            Authentication = parsedEvent.Authentication
                        };

                        log.Warn("NewEvent", UserService.username, "Model:" + eventToReturn.ToString(), "Employee is null");
                        return eventToReturn;
                    }

                    // Authentication is tested only after the employee is known, so the employee's
                    // name can be shown; nothing is saved.
                    if (parsedEvent.Authentication == AuthenticationType.Invalid)
                    {
                        var eventToReturn = new EventViewModel()
                        {
                            Created = parsedEvent.Created,
                            Employee = employee.FullName,
                            Controller = parsedEvent.Controller,
                            Card1Part = parsedEvent.Card1Part,
                            Card2Part = parsedEvent.Card2Part,
                            Type = EventType.NotAssigned,
                            EventValidity = EventValidityType.Error,
                            Notice = Resources.Events.Event_Notice_NotValid,
                            Authentication = parsedEvent.Authentication
                        };

                        log.Warn("NewEvent", UserService.username, "Model:" + eventToReturn.ToString(), "Authentication is invalid");
                        return eventToReturn;
                    }


                    // The latest non-removed event at or before this reading. Unlike the queries
                    // below, this one includes an equal timestamp, which lets an exact duplicate
                    // be detected.
                    var lastEvent =
                        ctx.Events
                        .Where(ev => ev.EmployeeId == employee.Id && ev.Removed == false)
                        .Where(ev => ev.Created <= parsedEvent.Created)
                        .OrderByDescending(ev => ev.Created)
                        .FirstOrDefault();

                    // Readings closer than minimumTimeBetweenEvents seconds to that event are
                    // never saved. Example with a 60-second minimum: 0 s apart returns Same, 1.5 s
                    // returns null, and 30 s returns a TooCloseToLastEvent error. lastEvent is
                    // never later than the reading, so the difference is never negative.
                    if (lastEvent != null && Math.Abs(parsedEvent.Created.Subtract(lastEvent.Created).TotalSeconds) < AppSettings.minimumTimeBetweenEvents)
                    {
                        var difference = Math.Abs(parsedEvent.Created.Subtract(lastEvent.Created).TotalSeconds);

                        // An exact repeat of a stored reading; only EventValidity is filled in.
                        if (difference == 0)
                        {
                            EventViewModel eventSame = new EventViewModel()
                            {
                                EventValidity = EventValidityType.Same
                            };
                            log.Warn("NewEvent", UserService.username, "Model:" + eventSame.ToString(), "Last event is same");
                            return eventSame;
                        }
                        else if (difference < 2)
                        {
                            // Under two seconds the reading is dropped as a debounce. The null
                            // return carries no view model at all.
                            log.Warn("NewEvent", UserService.username, string.Format("Time difference:{0}", difference), "Debouncing between events.");
                            return null;
                        }
                        else
                        {
                            // Between two seconds and the minimum, the reading is reported as an
                            // Error but still not saved.
                            var eventToReturn = new EventViewModel()
                            {
                                Created = parsedEvent.Created,
                                Employee = employee.FullName,
                                Controller = parsedEvent.Controller,
                                Card1Part = parsedEvent.Card1Part,
                                Card2Part = parsedEvent.Card2Part,
                                Type = EventType.NotAssigned,
                                EventValidity = EventValidityType.Error,
                                Notice = Resources.Events.Event_Notice_TooCloseToLastEvent,
                                Authentication = parsedEvent.Authentication
                            };

                            log.Warn("NewEvent", UserService.username, "Model:" + eventToReturn.ToString(), "Last event is null or minimum time not reached");
                            return eventToReturn;
                        }
                    }

                    // The latest regular entrance and exit strictly before the reading. Together
                    // they tell FixEventType and GetClosestSchedule whether a regular shift is
                    // open.
                    var lastRegularEntrance =
                        ctx.Events
                        .Where(ev => ev.Removed == false && ev.EmployeeId == employee.Id && ev.Type == EventType.RegularEntrance && ev.Created < parsedEvent.Created)
                        .OrderByDescending(ev => ev.Created)
                        .FirstOrDefault();

                    var lastRegularExit =
                        ctx.Events
                        .Where(ev => ev.Removed == false && ev.EmployeeId == employee.Id && ev.Type == EventType.RegularExit && ev.Created < parsedEvent.Created)
                        .OrderByDescending(ev => ev.Created)
                        .FirstOrDefault();

                    // Starts from the primary schedule, which stays the choice unless an
                    // alternative is selected below.
                    var schedule = employee.WorkingSchedule;

                    // Alternatives are considered only when the primary schedule exists and is not
                    // Flexible.
                    if (schedule != null && schedule.Type != WorkingHourType.Flexible)
                    {
                        // Up to three candidates, primary first. The order matters because
                        // GetClosestSchedule falls back to the first candidate for event types it
                        // does not match by time.
                        List<WorkingSchedule> workings = new List<WorkingSchedule>() { employee.WorkingSchedule };

                        if (employee.WorkingSchedule2Id != null)
                            workings.Add(employee.WorkingSchedule2);
                        if (employee.WorkingSchedule3Id != null)
                            workings.Add(employee.WorkingSchedule3);

                        if (workings.Count > 1)
                        {
                            // If any candidate is Flexible, no selection is made and the primary
                            // is kept.
                            if (!workings.Any(s => s.Type == WorkingHourType.Flexible))
                            {
                                // ?? keeps the primary when no candidate qualifies, for instance
                                // when none of them works on that weekday.
                                schedule = EventService.GetClosestSchedule(workings, parsedEvent, lastEvent, lastRegularEntrance, lastRegularExit) ?? schedule;
                            }
                        }
                    }

                    // Reached only when the employee has no primary schedule; reported as an Error
                    // and not saved.
                    if (schedule == null)
                    {
                        var eventToReturn = new EventViewModel()
                        {
                            Created = parsedEvent.Created,
                            Employee = "",
                            Controller = parsedEvent.Controller,
                            Card1Part = parsedEvent.Card1Part,
                            Card2Part = parsedEvent.Card2Part,
                            Type = EventType.NotAssigned,
                            EventValidity = EventValidityType.Error,
                            Notice = "Schedule error",
                            Authentication = parsedEvent.Authentication
                        };

                        log.Error("NewEvent", UserService.username, "Model:" + eventToReturn.ToString(), "Schedule is null");
                        return eventToReturn;
                    }

                    // Picks the weekday entry for the reading's date, which supplies the start,
                    // the end and the working flag copied below.
                    var weekSchedule = EventService.GetWeekDay(parsedEvent.Created.DayOfWeek, schedule);

                    // The schedule values and the day's hours are copied into a new
                    // EventWorkingSchedule on the event, so CheckEvent and later retyping read
                    // these copies rather than the employee's schedule. TypeFromController keeps
                    // the raw type so FixFutureEventsType can derive Type again later.
                    var eventToAdd = new Event()
                    {
                        Authentication = parsedEvent.Authentication,
                        Card1Part = parsedEvent.Card1Part,
                        Card2Part = parsedEvent.Card2Part,
                        TypeFromController = parsedEvent.Type,
                        Controller = parsedEvent.Controller,
                        Removed = false,
                        Created = parsedEvent.Created,
                        SystemDateTime = DateTime.Now,
                        WorkingSchedule = new EventWorkingSchedule()
                        {
                            Type = schedule.Type,
                            OffsetEntrance = schedule.OffsetEntrance,
                            OffsetExit = schedule.OffsetExit,
                            UseOffsetEntrance = schedule.UseOffsetEntrance,
                            OffsetOvertime = schedule.OffsetOvertime,
                            TotalHours = schedule.TotalHours,
                            ClosingHours = schedule.ClosingHours,
                            BreakStartHour = schedule.BreakStartHour,
                            BreakStartMinute = schedule.BreakStartMinute,
                            BreakEndHour = schedule.BreakEndHour,
                            BreakEndMinute = schedule.BreakEndMinute,
                            BreakTotal = schedule.BreakTotal,
                            BreakTotalMax = schedule.BreakTotalMax,
                            StartHour = weekSchedule.StartHour,
                            StartMinute = weekSchedule.StartMinute,
                            EndHour = weekSchedule.EndHour,
                            EndMinute = weekSchedule.EndMinute,
                            Working = weekSchedule.Working
                        },
                        EmployeeId = employee.Id
                    };

                    // Sets Type from the raw type and the earlier events before saving. For
                    // NotAssigned, or when the previous event's type has no rule, FixEventType
                    // leaves Type untouched.
                    EventService.FixEventType(eventToAdd, parsedEvent.Type, lastEvent, schedule.Type, lastRegularEntrance, lastRegularExit);

                    ctx.Events.Add(eventToAdd);
                    // Saving assigns the Id and makes the row visible to the separate contexts
                    // opened by FixFutureEventsType and CheckEvent, so both calls must stay after
                    // this line.
                    ctx.SaveChanges();

                    // A reading stored out of order changes the sequence that later events were
                    // typed against, so every later event is retyped.
                    EventService.FixFutureEventsType(eventToAdd);

                    var eventToReturnm = new EventViewModel()
                    {
                        Id = eventToAdd.Id,
                        Created = eventToAdd.Created,
                        Employee = employee.FullName,
                        PersonalNumber = employee.PersonalNumber,
                        Controller = eventToAdd.Controller,
                        Card1Part = eventToAdd.Card1Part,
                        Card2Part = eventToAdd.Card2Part,
                        Type = eventToAdd.Type,
                        Authentication = parsedEvent.Authentication
                    };
                    // Grades the saved event in its own context; only the notice and validity are
                    // taken from the result.
                    var eventCheck = CheckEvent(eventToReturnm.Id);

                    eventToReturnm.Notice = eventCheck.Notice;
                    eventToReturnm.EventValidity = eventCheck.EventValidity;

                    log.Info("NewEvent", UserService.username, "Model:" + eventToReturnm.ToString(), "Success");
                    return eventToReturnm;
                }
            }
            catch (Exception ex)
            {
                log.Error("NewEvent", UserService.username, "Event:" + parsedEvent.ToString(), "", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Runs FixEventType again on each non-removed event of the same employee created after
        /// newEvent. Each uses its stored TypeFromController and the schedule type in its own
        /// snapshot.
        /// </summary>
        private static void FixFutureEventsType(Event newEvent)
        {
            using (var ctx = new WorkingHoursDBContext())
            {
                // Ordered oldest first; the loop below depends on this order.
                var futureEvents =
                    ctx.Events
                    .Where(ev => ev.EmployeeId == newEvent.EmployeeId && ev.Removed == false)
                    .Where(ev => ev.Created > newEvent.Created)
                    .OrderBy(ev => ev.Created)
                    .ToList();

                // Each event is saved before the next one is processed, so the next iteration's
                // queries see the new type of its predecessor. Processing in Created order is what
                // lets one change carry through the whole later sequence.
                foreach (var futureEvent in futureEvents)
                {
                    // Strictly earlier than the event being retyped, so it can be newEvent itself
                    // or an event already retyped in this loop.
                    var lastEvent =
                        ctx.Events
                        .Where(ev => ev.EmployeeId == futureEvent.EmployeeId && ev.Removed == false)
                        .Where(ev => ev.Created < futureEvent.Created)
                        .OrderByDescending(ev => ev.Created)
                        .FirstOrDefault();

                    // Include loads the entrance's schedule snapshot because FixEventType reads
                    // its ClosingHours.
                    var lastRegularEntrance =
                       ctx.Events.Include(ev => ev.WorkingSchedule)
                       .Where(ev => ev.Removed == false && ev.EmployeeId == futureEvent.EmployeeId && ev.Type == EventType.RegularEntrance && ev.Created < futureEvent.Created)
                       .OrderByDescending(ev => ev.Created)
                       .FirstOrDefault();

                    var lastRegularExit =
                        ctx.Events
                        .Where(ev => ev.Removed == false && ev.EmployeeId == futureEvent.EmployeeId && ev.Type == EventType.RegularExit && ev.Created < futureEvent.Created)
                        .OrderByDescending(ev => ev.Created)
                        .FirstOrDefault();

                    EventService.FixEventType(futureEvent, futureEvent.TypeFromController, lastEvent, futureEvent.WorkingSchedule.Type, lastRegularEntrance, lastRegularExit);

                    // The row is marked modified and saved even when FixEventType kept the same
                    // type.
                    ctx.Entry(futureEvent).State = EntityState.Modified;
                    ctx.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Derives newEvent.Type from the raw controller type eventType, the previous event and the
        /// latest regular entrance and exit. Pause, official and private types are kept as given,
        /// and RegularExit stays an exit. RegularEntrance and Extender readings alternate: after an
        /// exit of some kind they become the matching entrance, and after an entrance the choice
        /// depends on whether a regular shift is open. Fixed and PartlyFlexible share the same
        /// rules, while Flexible drops the ClosingHours cut-off. Nothing is saved here.
        /// </summary>
        private static void FixEventType(Event newEvent, EventType eventType, Event lastEvent, WorkingHourType scheduleType, Event lastRegularEntrance, Event lastRegularExit)
        {
            switch (scheduleType)
            {
                case WorkingHourType.Fixed:
                    #region Fixed
                    switch (eventType)
                    {
                        // NotAssigned readings keep whatever Type the event already has.
                        case EventType.NotAssigned:
                            break;

                        case EventType.RegularEntrance:
                        case EventType.Extender:
                            // The employee's first event is always a regular entrance.
                            if (lastEvent == null)
                            {
                                newEvent.Type = EventType.RegularEntrance;
                            }
                            else
                            {
                                // A previous type not listed here leaves Type unchanged.
                                switch (lastEvent.Type)
                                {
                                    // After any entrance, what matters is whether a regular shift
                                    // is still open, which the latest regular entrance and exit
                                    // decide.
                                    case EventType.RegularEntrance:
                                    case EventType.PauseEntrance:
                                    case EventType.OfficialEntrance:
                                    case EventType.PrivateEntrance:
                                        // No regular entrance yet, so there is nothing to close,
                                        // and this reading opens a shift.
                                        if (lastRegularEntrance == null)
                                        {
                                            newEvent.Type = EventType.RegularEntrance;
                                        }
                                        else
                                        {
                                            // A regular entrance with no regular exit ever
                                            // recorded: the shift is open.
                                            if (lastRegularExit == null)
                                            {
                                                // An Extender reading while a shift is open is
                                                // recorded as a regular entrance, not an exit.
                                                if (eventType == EventType.Extender)
                                                {
                                                    newEvent.Type = EventType.RegularEntrance;
                                                }
                                                else
                                                {
                                                    // Hours since the open entrance, compared with the
                                                    // ClosingHours in that entrance's snapshot. Example:
                                                    // ClosingHours 14 and an entrance on Monday at
                                                    // 07:00. A reading Monday 15:30 (8.5 h) closes the
                                                    // shift as RegularExit. A reading Tuesday 08:00 (25
                                                    // h) is too late to belong to it and opens a new
                                                    // shift as RegularEntrance. A null ClosingHours
                                                    // never starts a new shift.
                                                    double closingTime = (newEvent.Created.Subtract(lastRegularEntrance.Created)).TotalHours;
                                                    if (closingTime > lastRegularEntrance.WorkingSchedule.ClosingHours &&
                                                        lastRegularEntrance.WorkingSchedule.ClosingHours != null)
                                                    {
                                                        newEvent.Type = EventType.RegularEntrance;
                                                    }
                                                    else
                                                    {
                                                        newEvent.Type = EventType.RegularExit;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Open only if the latest entrance is strictly later
                                                // than the latest exit; equal times count as closed.
                                                if (lastRegularEntrance.Created.CompareTo(lastRegularExit.Created) > 0)
                                                {
                                                    if (eventType == EventType.Extender)
                                                    {
                                                        newEvent.Type = EventType.RegularEntrance;
                                                    }
                                                    else
                                                    {
                                                        double closingTime = (newEvent.Created.Subtract(lastRegularEntrance.Created)).TotalHours;
                                                        if (closingTime > lastRegularEntrance.WorkingSchedule.ClosingHours &&
                                                            lastRegularEntrance.WorkingSchedule.ClosingHours != null)
                                                        {
                                                            newEvent.Type = EventType.RegularEntrance;
                                                        }
                                                        else
                                                        {
                                                            newEvent.Type = EventType.RegularExit;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // The last regular exit is as late as or later than
                                                    // the entrance, so the shift is closed and this
                                                    // reading opens a new one.
                                                    newEvent.Type = EventType.RegularEntrance;
                                                }
                                            }
                                        }
                                        break;

                                    case EventType.RegularExit:
                                        // After a regular exit, the next regular or Extender
                                        // reading opens a shift.
                                        newEvent.Type = EventType.RegularEntrance;
                                        break;

                                    // A regular or Extender reading right after a pause, official
                                    // or private exit is taken as the return from it.
                                    case EventType.PauseExit:
                                        newEvent.Type = EventType.PauseEntrance;
                                        break;

                                    case EventType.OfficialExit:
                                        newEvent.Type = EventType.OfficialEntrance;
                                        break;

                                    case EventType.PrivateExit:
                                        newEvent.Type = EventType.PrivateEntrance;
                                        break;
                                }
                            }
                            break;

                        // An explicit exit reading stays an exit without any open-shift test;
                        // CheckEvent reports the pairing errors.
                        case EventType.RegularExit:
                            newEvent.Type = EventType.RegularExit;
                            break;

                        // These types are taken exactly as the controller sent them.
                        case EventType.PauseEntrance:
                        case EventType.PauseExit:
                        case EventType.OfficialEntrance:
                        case EventType.OfficialExit:
                        case EventType.PrivateEntrance:
                        case EventType.PrivateExit:
                            newEvent.Type = eventType;
                            break;
                    }
                    #endregion
                    break;

                // The same rules as Fixed, ClosingHours cut-off included.
                case WorkingHourType.PartlyFlexible:
                    #region PartlyFlexible
                    switch (eventType)
                    {
                        case EventType.NotAssigned:
                            break;

                        case EventType.RegularEntrance:
                        case EventType.Extender:
                            if (lastEvent == null)
                            {
                                newEvent.Type = EventType.RegularEntrance;
                            }
                            else
                            {
                                switch (lastEvent.Type)
                                {
                                    case EventType.RegularEntrance:
                                    case EventType.PauseEntrance:
                                    case EventType.OfficialEntrance:
                                    case EventType.PrivateEntrance:
                                        if (lastRegularEntrance == null)
                                        {
                                            newEvent.Type = EventType.RegularEntrance;
                                        }
                                        else
                                        {
                                            if (lastRegularExit == null)
                                            {
                                                if (eventType == EventType.Extender)
                                                {
                                                    newEvent.Type = EventType.RegularEntrance;
                                                }
                                                else
                                                {
                                                    double closingTime = (newEvent.Created.Subtract(lastRegularEntrance.Created)).TotalHours;
                                                    if (closingTime > lastRegularEntrance.WorkingSchedule.ClosingHours &&
                                                        lastRegularEntrance.WorkingSchedule.ClosingHours != null)
                                                    {
                                                        newEvent.Type = EventType.RegularEntrance;
                                                    }
                                                    else
                                                    {
                                                        newEvent.Type = EventType.RegularExit;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (lastRegularEntrance.Created.CompareTo(lastRegularExit.Created) > 0)
                                                {
                                                    if (eventType == EventType.Extender)
                                                    {
                                                        newEvent.Type = EventType.RegularEntrance;
                                                    }
                                                    else
                                                    {
                                                        double closingTime = (newEvent.Created.Subtract(lastRegularEntrance.Created)).TotalHours;
                                                        if (closingTime > lastRegularEntrance.WorkingSchedule.ClosingHours &&
                                                            lastRegularEntrance.WorkingSchedule.ClosingHours != null)
                                                        {
                                                            newEvent.Type = EventType.RegularEntrance;
                                                        }
                                                        else
                                                        {
                                                            newEvent.Type = EventType.RegularExit;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    newEvent.Type = EventType.RegularEntrance;
                                                }
                                            }
                                        }
                                        break;

                                    case EventType.RegularExit:
                                        newEvent.Type = EventType.RegularEntrance;
                                        break;

                                    case EventType.PauseExit:
                                        newEvent.Type = EventType.PauseEntrance;
                                        break;

                                    case EventType.OfficialExit:
                                        newEvent.Type = EventType.OfficialEntrance;
                                        break;

                                    case EventType.PrivateExit:
                                        newEvent.Type = EventType.PrivateEntrance;
                                        break;
                                }
                            }
                            break;

                        case EventType.RegularExit:
                            newEvent.Type = EventType.RegularExit;
                            break;

                        case EventType.PauseEntrance:
                        case EventType.PauseExit:
                        case EventType.OfficialEntrance:
                        case EventType.OfficialExit:
                        case EventType.PrivateEntrance:
                        case EventType.PrivateExit:
                            newEvent.Type = eventType;
                            break;
                    }
                    #endregion
                    break;

                // The same alternation as Fixed, except that an open shift is always closed by the
                // next regular reading, however many hours have passed.
                case WorkingHourType.Flexible:
                    #region Flexible
                    switch (eventType)
                    {
                        case EventType.NotAssigned:
                            break;

                        case EventType.RegularEntrance:
                        case EventType.Extender:
                            if (lastEvent == null)
                            {
                                newEvent.Type = EventType.RegularEntrance;
                            }
                            else
                            {
                                switch (lastEvent.Type)
                                {
                                    case EventType.RegularEntrance:
                                    case EventType.PauseEntrance:
                                    case EventType.OfficialEntrance:
                                    case EventType.PrivateEntrance:
                                        if (lastRegularEntrance == null)
                                        {
                                            newEvent.Type = EventType.RegularEntrance;
                                        }
                                        else
                                        {
                                            if (lastRegularExit == null)
                                            {
                                                if (eventType == EventType.Extender)
                                                {
                                                    newEvent.Type = EventType.RegularEntrance;
                                                }
                                                else
                                                {
                                                    // No ClosingHours test here: the reading closes the
                                                    // open shift.
                                                    newEvent.Type = EventType.RegularExit;
                                                }
                                            }
                                            else
                                            {
                                                if (lastRegularEntrance.Created.CompareTo(lastRegularExit.Created) > 0)
                                                {
                                                    if (eventType == EventType.Extender)
                                                    {
                                                        newEvent.Type = EventType.RegularEntrance;
                                                    }
                                                    else
                                                    {
                                                        newEvent.Type = EventType.RegularExit;
                                                    }
                                                }
                                                else
                                                {
                                                    newEvent.Type = EventType.RegularEntrance;
                                                }
                                            }
                                        }
                                        break;

                                    case EventType.RegularExit:
                                        newEvent.Type = EventType.RegularEntrance;
                                        break;

                                    case EventType.PauseExit:
                                        newEvent.Type = EventType.PauseEntrance;
                                        break;

                                    case EventType.OfficialExit:
                                        newEvent.Type = EventType.OfficialEntrance;
                                        break;

                                    case EventType.PrivateExit:
                                        newEvent.Type = EventType.PrivateEntrance;
                                        break;
                                }
                            }
                            break;

                        case EventType.RegularExit:
                            newEvent.Type = EventType.RegularExit;
                            break;

                        case EventType.PauseEntrance:
                        case EventType.PauseExit:
                        case EventType.OfficialEntrance:
                        case EventType.OfficialExit:
                        case EventType.PrivateEntrance:
                        case EventType.PrivateExit:
                            newEvent.Type = eventType;
                            break;
                    }
                    #endregion
                    break;
            }

            //only type change
        }

        /// <summary>
        /// Returns the schedule's entry for the weekday; NewEvent copies its start, end and working
        /// flag into each event.
        /// </summary>
        public static WorkingDay GetWeekDay(DayOfWeek day, WorkingSchedule schedule)
        {
            switch (day)
            {
                case DayOfWeek.Monday: return schedule.Monday;
                case DayOfWeek.Tuesday: return schedule.Tuesday;
                case DayOfWeek.Wednesday: return schedule.Wednesday;
                case DayOfWeek.Thursday: return schedule.Thursday;
                case DayOfWeek.Friday: return schedule.Friday;
                case DayOfWeek.Saturday: return schedule.Saturday;
                case DayOfWeek.Sunday: return schedule.Sunday;
                // Reached only by a DayOfWeek value outside the seven named days.
                default: return schedule.Monday;
            }
        }
        #endregion

        #region Passive

        /// <summary>
        /// Check if the entrance event is before working hours begin time.
        /// </summary>
        /// <param name="e">Event to check</param>
        /// <returns></returns>
        public static bool EarlyRegularEntrance(Event e, bool isFixed)
        {
            try
            {
                TimeSpan created;
                // With isFixed true, used for Fixed schedules, the time is first shifted forward
                // by OffsetEntrance minutes. Example: window 08:00–16:00 and offset 15. 07:50
                // becomes 08:05 and is inside; 07:40 becomes 07:55 and is flagged.
                if (!isFixed)
                {
                    created = e.Created.TimeOfDay;
                }
                else
                {
                    // TimeOfDay is taken after the shift, so a shift past midnight wraps into the
                    // early hours. OffsetEntrance must have a value for the cast.
                    created = e.Created.AddMinutes((double)e.WorkingSchedule.OffsetEntrance).TimeOfDay;
                }

                // Start and end come from the event's schedule snapshot; their hours and minutes
                // must be set, since .Value is read.
                var start = new TimeSpan(e.WorkingSchedule.StartHour.Value, e.WorkingSchedule.StartMinute.Value, 0);
                var end = new TimeSpan(e.WorkingSchedule.EndHour.Value, e.WorkingSchedule.EndMinute.Value, 0);

                // True whenever the possibly shifted time lies outside the inclusive window, which
                // covers times after the end as well as before the start.
                return !IsBetweenEvents(created, start, end, true);
            }
            catch (Exception ex)
            {
                log.Error("EarlyRegularEntrance", UserService.username, string.Format("Event:{0};Fixed:{1}", e.ToString(), isFixed), "", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Check if the entrance event is after working hours begin time.
        /// </summary>
        /// <param name="e">Event to check</param>
        /// <returns></returns>
        public static bool LateRegularEntrance(Event e)
        {
            try
            {
                var created = e.Created.TimeOfDay;
                var start = new TimeSpan(e.WorkingSchedule.StartHour.Value, e.WorkingSchedule.StartMinute.Value, 0);
                var end = new TimeSpan(e.WorkingSchedule.EndHour.Value, e.WorkingSchedule.EndMinute.Value, 0);

                // Late means strictly inside the start–end window, so arriving exactly at the
                // start is not late. Example: window 08:00–16:00: 08:01 is late and 08:00 is not.
                // Times outside the window also return false.
                return IsBetweenEvents(created, start, end, false);
            }
            catch (Exception ex)
            {
                log.Error("LateRegularEntrance", UserService.username, "Event:" + e.ToString(), "", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Check if the exit event is before working hours end time.
        /// </summary>
        /// <param name="e">Event to check</param>
        /// <returns></returns>
        public static bool EarlyRegularExit(Event e)
        {
            try
            {
                var created = e.Created.TimeOfDay;
                var start = new TimeSpan(e.WorkingSchedule.StartHour.Value, e.WorkingSchedule.StartMinute.Value, 0);
                var end = new TimeSpan(e.WorkingSchedule.EndHour.Value, e.WorkingSchedule.EndMinute.Value, 0);

                // Early means strictly inside the window, so leaving exactly at the end is not
                // early. Example: window 08:00–16:00: 15:59 is early and 16:00 is not.
                return IsBetweenEvents(created, start, end, false);
            }
            catch (Exception ex)
            {
                log.Error("EarlyRegularExit", UserService.username, "Event:" + e.ToString(), "", ex);
                throw ex;
            }
        }

        /// <summary>
        /// The exit counterpart of EarlyRegularEntrance: true when the exit time, moved back by
        /// OffsetExit minutes for Fixed schedules, falls outside the inclusive working window.
        /// </summary>
        public static bool LateRegularExit(Event e, bool isFixed)
        {
            try
            {
                TimeSpan created;
                if (!isFixed)
                {
                    created = e.Created.TimeOfDay;
                }
                else
                {
                    // Example: window 08:00–16:00 and OffsetExit 30. Leaving 16:20 becomes 15:50
                    // and is inside; leaving 16:40 becomes 16:10 and is flagged. OffsetExit must
                    // have a value here.
                    created = e.Created.AddMinutes(-e.WorkingSchedule.OffsetExit.Value).TimeOfDay;
                }
                var start = new TimeSpan(e.WorkingSchedule.StartHour.Value, e.WorkingSchedule.StartMinute.Value, 0);
                var end = new TimeSpan(e.WorkingSchedule.EndHour.Value, e.WorkingSchedule.EndMinute.Value, 0);

                return !IsBetweenEvents(created, start, end, true);
            }
            catch (Exception ex)
            {
                log.Error("LateRegularExit", UserService.username, string.Format("Event:{0};Fixed:{1}", e.ToString(), isFixed), "", ex);
                throw ex;
            }
        }

        public static bool IsInBreakTime(Event e)
        {
            try
            {
                var created = e.Created.TimeOfDay;
                var start = new TimeSpan(e.WorkingSchedule.BreakStartHour.Value, e.WorkingSchedule.BreakStartMinute.Value, 0);
                var end = new TimeSpan(e.WorkingSchedule.BreakEndHour.Value, e.WorkingSchedule.BreakEndMinute.Value, 0);

                // True only strictly inside the break window, so times exactly at the break start
                // or end are outside. All four break fields in the snapshot must be set.
                return IsBetweenEvents(created, start, end, false);
            }
            catch (Exception ex)
            {
                log.Error("IsInBreakTime", UserService.username, "Event:" + e.ToString(), "", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the minutes of the entrance–exit span that fall inside the night window from
        /// AppSettings, working on times of day only. The five cases are tested in order and the
        /// first match wins. A negative difference, which arises when an interval crosses midnight,
        /// is corrected by adding a full day.
        /// </summary>
        public static double CalculateNightTime(TimeSpan entranceTime, TimeSpan exitTime)
        {
            try
            {
                var nightTimeStart = AppSettings.nightTimeStart;
                var nightTimeEnd = AppSettings.nightTimeEnd;

                double nightTime = 0;

                // The night window lies wholly inside the shift, so the whole night counts.
                // Example: night 22:00–06:00 and shift 21:00–07:00 give 06:00 − 22:00 = −960,
                // corrected to 480.
                if (IsBetweenEvents(nightTimeStart, entranceTime, exitTime, true) && IsBetweenEvents(nightTimeEnd, entranceTime, exitTime, true))
                {
                    nightTime = nightTimeEnd.Subtract(nightTimeStart).TotalMinutes;
                }
                else if (IsBetweenEvents(entranceTime, nightTimeStart, nightTimeEnd, true) &&
                    !IsBetweenEvents(exitTime, nightTimeStart, nightTimeEnd, true))
                {
                    // The shift starts during the night and ends after it, so the count runs from
                    // entrance to night end. Example: night 22:00–06:00 and shift 23:00–08:00 give
                    // −1020, corrected to 420.
                    nightTime = nightTimeEnd.Subtract(entranceTime).TotalMinutes;
                }
                else if (!IsBetweenEvents(entranceTime, nightTimeStart, nightTimeEnd, true) &&
                    IsBetweenEvents(exitTime, nightTimeStart, nightTimeEnd, true))
                {
                    // The shift starts before the night and ends inside it. Example: night
                    // 22:00–06:00 and shift 20:00–04:00 give 04:00 − 22:00 = −1080, corrected to
                    // 360 minutes.
                    nightTime = exitTime.Subtract(nightTimeStart).TotalMinutes;
                }
                else if (IsBetweenEvents(entranceTime, nightTimeStart, nightTimeEnd, true) &&
                    IsBetweenEvents(exitTime, nightTimeStart, nightTimeEnd, true))
                {
                    // The shift lies wholly inside the night.
                    nightTime = exitTime.Subtract(entranceTime).TotalMinutes;
                }
                else if (!IsBetweenEvents(entranceTime, nightTimeStart, nightTimeEnd, true) &&
                    !IsBetweenEvents(exitTime, nightTimeStart, nightTimeEnd, true))
                {
                    nightTime = 0;
                }

                // Negative only when the subtracted time is later in the day, that is, when the
                // interval crosses midnight.
                if (nightTime < 0)
                {
                    nightTime = nightTime + 1440; //1440 = 24h
                }

                return nightTime;
            }
            catch (Exception ex)
            {
                log.Error("CalculateNightTime", UserService.username, "Entrance:" + entranceTime.ToString() + ", Exit:" + exitTime.ToString(), "", ex);
                throw ex;
            }
        }
        #endregion

        #region Internal

        /// <summary>
        /// Check if the event is between 2 events.
        /// </summary>
        /// <param name="toCheck">Time to check</param>
        /// <param name="start">Start time</param>
        /// <param name="end">End time</param>
        /// <returns>True if it is</returns>
        private static bool IsBetweenEvents(TimeSpan toCheck, TimeSpan start, TimeSpan end, bool includeBorders)
        {
            try
            {
                // A window with start <= end is an ordinary same-day range, and includeBorders
                // decides whether start and end themselves count. When start equals end, only that
                // exact time counts with borders and nothing counts without.
                if (start <= end)
                {
                    if (includeBorders)
                    {
                        if (toCheck >= start &&
                            toCheck <= end)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (toCheck > start &&
                            toCheck < end)
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    // start > end means the window crosses midnight, so inside means after start
                    // or before end. Example: 22:00–06:00 contains 23:00 and 05:00 but not 12:00.
                    if (includeBorders)
                    {
                        if (toCheck >= start ||
                            toCheck <= end)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (toCheck > start ||
                            toCheck < end)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                log.Error("IsBetweenEvents", UserService.username, string.Format("Check:{0};Start:{1};End:{2};Borders:{3}", toCheck.ToString(), start.ToString(), end.ToString(), includeBorders), "", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Get the schedule that has the closest start time. To be used when there are more than one schedule for employee.
        /// </summary>
        /// <param name="schedules">List of schedules assigned to the employee</param>
        /// <param name="parsedEvent">Parsed event to check.</param>
        /// <returns>WorkingSchedule</returns>
        private static WorkingSchedule GetClosestSchedule(List<WorkingSchedule> schedules, ParsedEventViewModel parsedEvent, Event lastEvent, Event lastRegularEntrance, Event lastRegularExit)
        {
            try
            {
                // The first candidate, the primary schedule, is the starting value. The method
                // works out a provisional event type from the earlier events, then picks the
                // schedule whose hours are nearest the reading. The result can be null when no
                // candidate fits, and NewEvent then keeps the primary.
                WorkingSchedule schedule = schedules.FirstOrDefault();
                EventType eventType = parsedEvent.Type;

                // The first pass resolves an Extender from the previous event alone. After any
                // regular event or other entrance it becomes a regular entrance; after a pause,
                // official or private exit it becomes the matching entrance. With no rule for the
                // previous type it stays Extender and ends in the default branch below.
                switch (eventType)
                {
                    case EventType.Extender:
                        if (lastEvent == null)
                        {
                            eventType = EventType.RegularEntrance;
                        }
                        else
                        {
                            switch (lastEvent.Type)
                            {
                                case EventType.RegularEntrance:
                                case EventType.RegularExit:
                                case EventType.PauseEntrance:
                                case EventType.OfficialEntrance:
                                case EventType.PrivateEntrance:
                                    eventType = EventType.RegularEntrance;
                                    break;

                                case EventType.PauseExit:
                                    eventType = EventType.PauseEntrance;
                                    break;

                                case EventType.OfficialExit:
                                    eventType = EventType.OfficialEntrance;
                                    break;

                                case EventType.PrivateExit:
                                    eventType = EventType.PrivateEntrance;
                                    break;
                            }
                        }
                        break;
                }

                // The second pass splits a regular entrance into entrance or exit with the
                // open-shift and ClosingHours tests used by FixEventType. Extender was already
                // mapped above, so here it can become RegularExit too.
                switch (eventType)
                {
                    case EventType.RegularEntrance:
                        if (lastEvent == null)
                        {
                            eventType = EventType.RegularEntrance;
                        }
                        else
                        {
                            switch (lastEvent.Type)
                            {
                                case EventType.RegularEntrance:
                                case EventType.PauseEntrance:
                                case EventType.OfficialEntrance:
                                case EventType.PrivateEntrance:
                                    // A shift is open only when a regular entrance is strictly
                                    // later than any regular exit; otherwise this reading starts
                                    // one.
                                    if (lastRegularEntrance == null ||
                                        (lastRegularExit != null && lastRegularEntrance.Created.CompareTo(lastRegularExit.Created) <= 0))
                                    {
                                        eventType = EventType.RegularEntrance;
                                    }
                                    else
                                    {
                                        // Hours since the open entrance against its snapshot's
                                        // ClosingHours; past the limit the reading counts as a new
                                        // entrance, and a null ClosingHours never triggers this.
                                        double closingTime = (parsedEvent.Created.Subtract(lastRegularEntrance.Created)).TotalHours;
                                        if (closingTime > lastRegularEntrance.WorkingSchedule.ClosingHours &&
                                            lastRegularEntrance.WorkingSchedule.ClosingHours != null)
                                        {
                                            eventType = EventType.RegularEntrance;
                                        }
                                        else
                                        {
                                            eventType = EventType.RegularExit;
                                        }
                                    }
                                    break;

                                case EventType.RegularExit:
                                    eventType = EventType.RegularEntrance;
                                    break;

                                case EventType.PauseExit:
                                    eventType = EventType.PauseEntrance;
                                    break;

                                case EventType.OfficialExit:
                                    eventType = EventType.OfficialEntrance;
                                    break;

                                case EventType.PrivateExit:
                                    eventType = EventType.PrivateEntrance;
                                    break;
                            }
                        }
                        break;
                }

                // The third pass chooses by the provisional type. A RegularExit sent by the
                // controller reaches this pass unchanged.
                switch (eventType)
                {
                    case EventType.RegularEntrance:
                        // For entrances, the pick is the schedule working on the reading's weekday
                        // whose start is nearest in time of day. Example: starts 06:00 and 14:00
                        // with an entrance at 13:40 give distances of 7 h 40 min and 20 min, so
                        // the 14:00 schedule wins. Distance does not wrap at midnight, so 23:50 is
                        // 23 h 50 min from 00:00. No working schedule that day yields null.
                        switch (parsedEvent.Created.DayOfWeek)
                        {
                            case DayOfWeek.Monday:
                                schedule = schedules.Where(s => s.Monday.Working == true).OrderBy(s => Math.Abs(parsedEvent.Created.TimeOfDay.Ticks - s.Monday.Start.Ticks)).FirstOrDefault();
                                break;

                            case DayOfWeek.Tuesday:
                                schedule = schedules.Where(s => s.Tuesday.Working == true).OrderBy(s => Math.Abs(parsedEvent.Created.TimeOfDay.Ticks - s.Tuesday.Start.Ticks)).FirstOrDefault();
                                break;

                            case DayOfWeek.Wednesday:
                                schedule = schedules.Where(s => s.Wednesday.Working == true).OrderBy(s => Math.Abs(parsedEvent.Created.TimeOfDay.Ticks - s.Wednesday.Start.Ticks)).FirstOrDefault();
                                break;

                            case DayOfWeek.Thursday:
                                schedule = schedules.Where(s => s.Thursday.Working == true).OrderBy(s => Math.Abs(parsedEvent.Created.TimeOfDay.Ticks - s.Thursday.Start.Ticks)).FirstOrDefault();
                                break;

                            case DayOfWeek.Friday:
                                schedule = schedules.Where(s => s.Friday.Working == true).OrderBy(s => Math.Abs(parsedEvent.Created.TimeOfDay.Ticks - s.Friday.Start.Ticks)).FirstOrDefault();
                                break;

                            case DayOfWeek.Saturday:
                                schedule = schedules.Where(s => s.Saturday.Working == true).OrderBy(s => Math.Abs(parsedEvent.Created.TimeOfDay.Ticks - s.Saturday.Start.Ticks)).FirstOrDefault();
                                break;

                            case DayOfWeek.Sunday:
                                schedule = schedules.Where(s => s.Sunday.Working == true).OrderBy(s => Math.Abs(parsedEvent.Created.TimeOfDay.Ticks - s.Sunday.Start.Ticks)).FirstOrDefault();
                                break;
                        }
                        break;

                    case EventType.RegularExit:
                        // Exits use the same rule as entrances, but measured to the nearest day
                        // end.
                        switch (parsedEvent.Created.DayOfWeek)
                        {
                            case DayOfWeek.Monday:
                                schedule = schedules.Where(s => s.Monday.Working == true).OrderBy(s => Math.Abs(parsedEvent.Created.TimeOfDay.Ticks - s.Monday.End.Ticks)).FirstOrDefault();
                                break;

                            case DayOfWeek.Tuesday:
                                schedule = schedules.Where(s => s.Tuesday.Working == true).OrderBy(s => Math.Abs(parsedEvent.Created.TimeOfDay.Ticks - s.Tuesday.End.Ticks)).FirstOrDefault();
                                break;

                            case DayOfWeek.Wednesday:
                                schedule = schedules.Where(s => s.Wednesday.Working == true).OrderBy(s => Math.Abs(parsedEvent.Created.TimeOfDay.Ticks - s.Wednesday.End.Ticks)).FirstOrDefault();
                                break;

                            case DayOfWeek.Thursday:
                                schedule = schedules.Where(s => s.Thursday.Working == true).OrderBy(s => Math.Abs(parsedEvent.Created.TimeOfDay.Ticks - s.Thursday.End.Ticks)).FirstOrDefault();
                                break;

                            case DayOfWeek.Friday:
                                schedule = schedules.Where(s => s.Friday.Working == true).OrderBy(s => Math.Abs(parsedEvent.Created.TimeOfDay.Ticks - s.Friday.End.Ticks)).FirstOrDefault();
                                break;

                            case DayOfWeek.Saturday:
                                schedule = schedules.Where(s => s.Saturday.Working == true).OrderBy(s => Math.Abs(parsedEvent.Created.TimeOfDay.Ticks - s.Saturday.End.Ticks)).FirstOrDefault();
                                break;

                            case DayOfWeek.Sunday:
                                schedule = schedules.Where(s => s.Sunday.Working == true).OrderBy(s => Math.Abs(parsedEvent.Created.TimeOfDay.Ticks - s.Sunday.End.Ticks)).FirstOrDefault();
                                break;
                        }
                        break;

                    case EventType.PauseEntrance:
                        // A break return takes the first schedule whose inclusive break window
                        // contains the time. Failing that, it takes the schedule with a break end
                        // hour whose break end is nearest.
                        WorkingSchedule breakSchedule = schedules.Where(s => s.BreakEndHour != null && s.BreakStartHour != null &&
                    IsBetweenEvents(parsedEvent.Created.TimeOfDay, new TimeSpan(s.BreakStartHour.Value, s.BreakStartMinute.Value, 0), new TimeSpan(s.BreakEndHour.Value, s.BreakEndMinute.Value, 0), true)).FirstOrDefault();

                        if (breakSchedule == null)
                        {
                            breakSchedule = schedules.Where(s => s.BreakEndHour != null).OrderBy(s => Math.Abs(parsedEvent.Created.TimeOfDay.Ticks - s.BreakEnd.Ticks)).FirstOrDefault();
                        }
                        schedule = breakSchedule;

                        break;

                    case EventType.PauseExit:
                        // A break start also prefers a containing break window. Failing that, it
                        // takes the nearest break start among schedules with a break start hour.
                        WorkingSchedule breakSchedule2 = schedules.Where(s => s.BreakEndHour != null && s.BreakStartHour != null &&
                    IsBetweenEvents(parsedEvent.Created.TimeOfDay, new TimeSpan(s.BreakStartHour.Value, s.BreakStartMinute.Value, 0), new TimeSpan(s.BreakEndHour.Value, s.BreakEndMinute.Value, 0), true)).FirstOrDefault();

                        if (breakSchedule2 == null)
                        {
                            breakSchedule2 = schedules.Where(s => s.BreakStartHour != null).OrderBy(s => Math.Abs(parsedEvent.Created.TimeOfDay.Ticks - s.BreakStart.Ticks)).FirstOrDefault();
                        }
                        schedule = breakSchedule2;

                        break;

                    // Official, private and any other types keep the first candidate, the primary
                    // schedule.
                    default:
                        schedule = schedules.FirstOrDefault();
                        break;
                }

                return schedule;
            }
            catch (Exception ex)
            {
                // Candidate ids and names are written to the error log together with the event
                // data.
                StringBuilder sbSchedules = new StringBuilder();
                foreach (var s in schedules)
                {
                    sbSchedules.Append(string.Format("Id:{0};Name:{1};", s.Id, s.Name));
                }

                log.Error("GetClosestSchedule", UserService.username, "Schedules:" + sbSchedules.ToString() + ";Parsed event:" + parsedEvent.ToString() + ";Last event:" + lastEvent?.ToString() + ";Last regular entrance:" + lastRegularEntrance?.ToString() + ";Last regular exit:" + lastRegularExit?.ToString(), "", ex);
                throw ex;
            }
        }
        #endregion
    }
}
