/*
 * Counts how many employees use a given working schedule in any of their three schedule slots,
 * using three separate count queries on one database context.
 */
using System;
using System.Linq;
using WorkingHours.DAL;
using WorkingHours.ViewModels;

namespace WorkingHours.Services
{
    public static class DatabaseService
    {
        private static readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger("DatabaseService"));
        public static int GetEmployeesNumberInWorkingSchedule(int workingScheduleId)
        {
            try
            {
                int employeesCount = 0;
                using (var context = new WorkingHoursDBContext())
                {
                    employeesCount = context.Employees.Where(em => em.WorkingScheduleId == workingScheduleId).Count();
                    // The optional second and third slots are checked separately and added, so an
                    // employee who holds the same schedule in two slots is counted twice.
                    employeesCount = employeesCount + context.Employees.Where(em => em.WorkingSchedule2Id.HasValue && em.WorkingSchedule2Id.Value == workingScheduleId).Count();
                    employeesCount = employeesCount + context.Employees.Where(em => em.WorkingSchedule3Id.HasValue && em.WorkingSchedule3Id.Value == workingScheduleId).Count();
                }
                return employeesCount;
            }
            catch (Exception ex)
            {
                log.Error("GetEmployeesNumberInWorkingSchedule", UserService.username, "Working schedule id:" + workingScheduleId, "", ex);
                throw ex;
            }
        }
    }
}
