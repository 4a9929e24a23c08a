/*
 * Lists the employees of one business unit, work position or working schedule. The choice comes
 * from the listType and listId fields, which the caller sets before loading. Loaded runs a
 * filtered query into the window's own context and binds that context's in-memory Local set as
 * DataContext. Double-clicking a row opens EmployeeDetailsWindow modally for that employee. The
 * context is disposed when the window closes.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using WorkingHours.DAL;
using WorkingHours.Models;
using WorkingHours.Services;

namespace WorkingHours.Views
{
    /// <summary>
    /// Interaction logic for EmployeesListWindow.xaml
    /// </summary>
    public partial class EmployeesListWindow : Window
    {
        LoggerService log = new LoggerService(log4net.LogManager.GetLogger("EmployeesListWindow"));
        /// <summary>
        /// Local holds only entities tracked by this context, so a context per window keeps the
        /// grid limited to rows loaded here.
        /// </summary>
        WorkingHoursDBContext db = new WorkingHoursDBContext();
        /// <summary>
        /// Nullable; a null type reaches the default branch and closes the window.
        /// </summary>
        public EmployeesListType? listType;
        public int listId;

        public EmployeesListWindow()
        {
            InitializeComponent();
            Closed += (sender, e) => db.Dispose();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                //Validation
                if (listId == 0)
                {
                    this.Close();
                    log.Warn("Window_Loaded", UserService.username, string.Format("List id:{0};List id:{1}", listId, listType?.ToString()), "Id is 0");
                    return;
                }

                //Loading employees list according type
                switch (listType)
                {
                    case EmployeesListType.BusinessUnit:
                        // Load runs the query and attaches the results to the context without
                        // returning them. They then appear in db.Employees.Local.
                        db.Employees.Where(em => em.BusinessUnitId == listId).Load();
                        break;
                    case EmployeesListType.WorkPosition:
                        db.Employees.Where(em => em.WorkPositionId == listId).Load();
                        break;
                    case EmployeesListType.WorkingSchedule:
                        // An employee matches if any of its three schedule columns equals listId.
                        // For example, with listId 5, an employee whose WorkingScheduleId is 2 and
                        // WorkingSchedule2Id is 5 is included.
                        db.Employees.Where(em => em.WorkingScheduleId == listId || (em.WorkingSchedule2Id != null && em.WorkingSchedule2Id == listId) || (em.WorkingSchedule3Id != null && em.WorkingSchedule3Id == listId)).Load();
                        break;
                    // Covers a null type and any enum value not handled above.
                    default:
                        log.Warn("Window_Loaded", UserService.username, string.Format("List id:{0};List id:{1}", listId, listType?.ToString()), "Type is not valid");
                        this.Close();
                        return;
                }

                //Setting DataContext variable
                this.DataContext = db.Employees.Local;

                log.Info("Window_Loaded", UserService.username, string.Format("List id:{0};List id:{1}", listId, listType?.ToString()), "Success");
            }
            catch (Exception ex)
            {
                log.Error("Window_Loaded", UserService.username, string.Format("List id:{0};List id:{1}", listId, listType?.ToString()), "", ex);
            }
        }

        private void Employees_dg_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The cast yields null when nothing is selected or the selected item is not an
                // Employee, and that case is only logged.
                Employee empl = Employees_dg.SelectedItem as Employee;
                if (empl != null)
                {
                    // The details window queries with its own separate context, so it reloads the
                    // employee from the database by id.
                    EmployeeDetailsWindow detailsWindow = new EmployeeDetailsWindow();
                    detailsWindow.employeeId = empl.Id;

                    log.Info("Employees_dg_DoubleClick", UserService.username, string.Format("Item id:{0}", empl.Id), "Success: Before");
                    // ShowDialog blocks until the details window closes, so the "After" entry
                    // marks its closing.
                    detailsWindow.ShowDialog();
                    log.Info("Employees_dg_DoubleClick", UserService.username, string.Format("Item id:{0}", empl.Id), "Success: After");
                }
                else
                {
                    log.Error("Employees_dg_DoubleClick", UserService.username, string.Format("List id:{0};List id:{1}", listId, listType?.ToString()), "Not valid model", null);
                }
            }
            catch (Exception ex)
            {
                log.Error("Employees_dg_DoubleClick", UserService.username, string.Format("List id:{0};List id:{1}", listId, listType?.ToString()), "", ex);
            }
        }
    }
}
