/*
 * Creates the database only when it doesn't exist and seeds one active administrator account,
 * whose password is stored as the salted hash from UserService.
 */
using System.Data.Entity;
using WorkingHours.Models;
using WorkingHours.Services;

namespace WorkingHours.DAL
{
    public class WorkingHoursDBInitializer : CreateDatabaseIfNotExists<WorkingHoursDBContext>
    {
        protected override void Seed(WorkingHoursDBContext context)
        {
            context.Users.Add(new User
            {
                Username = "admin",
                Password = UserService.GenerateSaltedHash("admin"),
                Level = UserLevel.Administrator,
                Active = true
            });
        }
    }
}
