/*
 * Shows one employee, found by the public employeeId field, which the caller must set before the
 * window loads. The window keeps its own database context for its whole lifetime and disposes it
 * on Closed. The loaded Employee entity is bound directly as DataContext. A zero id or a missing
 * row closes the window instead.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WorkingHours.DAL;
using WorkingHours.Models;
using WorkingHours.Services;

namespace WorkingHours.Views
{
    /// <summary>
    /// Interaction logic for EmployeeDetailsWindow.xaml
    /// </summary>
    public partial class EmployeeDetailsWindow : Window
    {
        LoggerService log = new LoggerService(log4net.LogManager.GetLogger("EmployeeDetailsWindow"));
        /// <summary>
        /// Kept open for the window's lifetime, not disposed after the query, so the bound entity
        /// stays attached to a live context.
        /// </summary>
        WorkingHoursDBContext db = new WorkingHoursDBContext();
        /// <summary>
        /// Read only in Window_Loaded, so it must be assigned before Show or ShowDialog.
        /// </summary>
        public int employeeId;

        public EmployeeDetailsWindow()
        {
            InitializeComponent();
            Closed += (sender, e) => db.Dispose();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                //Validation
                if (employeeId == 0)
                {
                    this.Close();
                    log.Warn("Window_Loaded", UserService.username, string.Format("Employee id:{0}", employeeId), "Not valid id");
                    return;
                }

                //Loading employee
                var employee = db.Employees.FirstOrDefault(em => em.Id == employeeId);

                //If employee is not in database then need to close
                if (employee == null)
                {
                    // Close does not leave the method, so the log entry and the return still run
                    // after it.
                    this.Close();

                    log.Error("Window_Loaded", UserService.username, string.Format("Employee id:{0}", employeeId), "Employee do not exist in db", null);
                    return;
                }
                
                //Setting DataContext variable
                this.DataContext = employee;
                log.Info("Window_Loaded", UserService.username, string.Format("Employee id:{0}", employeeId), "Success");
            }
            catch (Exception ex)
            {
                log.Error("Window_Loaded", UserService.username, string.Format("Employee id:{0}", employeeId), "", ex);
            }
        }
    }
}
