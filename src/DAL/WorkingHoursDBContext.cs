/*
 * Entity Framework context for the whole data model, connecting through AppSettings.sql or, when
 * that is null, the WorkingHoursDB connection string. Its static constructor installs the
 * initializer once per AppDomain, and OnModelCreating sets keys and relationships beyond the
 * conventions.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using WorkingHours.Models;
using WorkingHours.Services;

namespace WorkingHours.DAL
{
    public class WorkingHoursDBContext : DbContext
    {
        /// <summary>
        /// Runs once before the first context is created, so every context shares the
        /// create-if-missing initializer.
        /// </summary>
        static WorkingHoursDBContext()
        {
            Database.SetInitializer(new WorkingHoursDBInitializer());
        }

        public WorkingHoursDBContext() : base(AppSettings.sql ?? "name=WorkingHoursDB")
        {
        }

        public DbSet<Employee> Employees { get; set; }

        public DbSet<Controller> Controllers { get; set; }

        public DbSet<Event> Events { get; set; }

        public DbSet<WorkingSchedule> WorkingSchedules { get; set; }

        public DbSet<BusinessUnit> BusinessUnits { get; set; }

        public DbSet<WorkPosition> WorkPositions { get; set; }

        public DbSet<Holiday> Holidays { get; set; }

        public DbSet<User> Users { get; set; }

        public DbSet<Settings> Settings { get; set; }

        public DbSet<Leave> Leaves { get; set; }

        public DbSet<LeaveDay> LeaveDays { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // The first schedule is required and the second and third are optional; WithMany()
            // with no argument gives WorkingSchedule no collection back to employees.
            modelBuilder.Entity<Employee>().HasRequired(em => em.WorkingSchedule).WithMany().HasForeignKey(em => em.WorkingScheduleId);
            modelBuilder.Entity<Employee>().HasOptional(em => em.WorkingSchedule2).WithMany().HasForeignKey(em => em.WorkingSchedule2Id);
            modelBuilder.Entity<Employee>().HasOptional(em => em.WorkingSchedule3).WithMany().HasForeignKey(em => em.WorkingSchedule3Id);

            // A card shares its employee's key
            modelBuilder.Entity<Employee>().HasOptional(em => em.Card).WithRequired();

            // An event's working schedule shares the event's key
            modelBuilder.Entity<Event>().HasRequired(ev => ev.WorkingSchedule).WithRequiredPrincipal();

            // Claims belong to their user: removed from the user, they are deleted
            modelBuilder.Entity<UserClaim>().HasKey(uc => new { uc.UserId, uc.Id });
            modelBuilder.Entity<User>().HasMany(u => u.Claims).WithRequired().HasForeignKey(uc => uc.UserId);
            // Id is generated by the database even though it is only half of the composite key.
            modelBuilder.Entity<UserClaim>().Property(uc => uc.Id).HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            // Settings rows are keyed by Name, so each name appears at most once, and a lookup by
            // name returns a single row or null.
            modelBuilder.Entity<Settings>().HasKey(s => s.Name);
        }
    }
}
