/*
 * Dialog that creates a new business unit or edits an existing one. The caller sets
 * businessUnitFromList before showing the dialog. A null item or one with Id 0 means create, and
 * any other Id means edit that row. Window_Loaded fills the form from the database, and
 * ConfirmButton_Click writes the form back through the same context. The saved unit is reported
 * back through businessUnitFromList together with DialogResult true.
 */
using log4net;
using System;
using System.Linq;
using System.Windows;
using WorkingHours.DAL;
using WorkingHours.Models;
using WorkingHours.Services;
using WorkingHours.ViewModels;

namespace WorkingHours.Views
{
    /// <summary>
    /// Логика взаимодействия для BusinessUnitWindow.xaml
    /// </summary>
    public partial class BusinessUnitWindow : Window
    {
        private readonly LoggerService log = new LoggerService(LogManager.GetLogger("BusinessUnitWindow"));
        /// <summary>
        /// One context serves both loading and saving for the window's whole lifetime, so the
        /// entity changed in ConfirmButton_Click is tracked by it; the Closed handler disposes it.
        /// </summary>
        WorkingHoursDBContext db = new WorkingHoursDBContext();
        /// <summary>
        /// Serves as both input and output for the caller. In edit mode this same object is updated
        /// in place after saving. In create mode it is replaced by a new item that holds the stored
        /// Id and a Count of 0.
        /// </summary>
        public BusinessUnitItemViewModel businessUnitFromList;
        public BusinessUnitWindow()
        {
            InitializeComponent();
            Closed += (sender, e) => db.Dispose();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without the BusinessUnitsRegister claim the window closes straight away, and the
                // return keeps the form from being filled.
                if (!UserService.Claims.Contains(UserClaimType.BusinessUnitsRegister))
                {
                    Close();
                    log.Warn("Window_Loaded", UserService.username, null, "Unauthorized");
                    return;
                }
                if (businessUnitFromList != null && businessUnitFromList.Id != 0)
                {
                    // Only Name and Description are projected into a fresh view model. If no row
                    // has that Id, FirstOrDefault gives null, the form has no DataContext, and
                    // Confirm later logs an invalid model.
                    BusinessUnit_fm.DataContext = (from bu in db.BusinessUnits
                                                   where bu.Id == businessUnitFromList.Id
                                                   select new BusinessUnitViewModel()
                                                   {
                                                       Name = bu.Name,
                                                       Description = bu.Description,
                                                   }).FirstOrDefault();
                }
                else
                {
                    BusinessUnit_fm.DataContext = new BusinessUnitViewModel();
                }
                log.Info("Window_Loaded", UserService.username, $"Business unit id:{businessUnitFromList?.Id}", "Success");
            }
            catch (Exception ex)
            {
                log.Error("Window_Loaded", UserService.username, $"Business unit id:{businessUnitFromList?.Id}", "", ex);
            }
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The cast relies on the form's DataContext being a BusinessUnitViewModel or null,
                // as Window_Loaded sets it.
                BusinessUnitViewModel model = (BusinessUnitViewModel)BusinessUnit_fm.DataContext;
                if (model != null && model.IsValid)
                {
                    if (businessUnitFromList != null && businessUnitFromList.Id != 0)
                    {
                        // The tracked entity is loaded again here, so the update below changes the
                        // stored row rather than the projection shown in the form.
                        BusinessUnit business_unit = (from bu in db.BusinessUnits
                                                      where bu.Id == businessUnitFromList.Id
                                                      select bu).FirstOrDefault();
                        if (business_unit != null)
                        {
                            business_unit.Name = model.Name;
                            business_unit.Description = model.Description;
                            db.SaveChanges();

                            // Copying the values into the caller's item lets any list holding that
                            // same object show them without reloading. Count is taken from the
                            // unit's Employees collection.
                            businessUnitFromList.Id = business_unit.Id;
                            businessUnitFromList.Name = business_unit.Name;
                            businessUnitFromList.Description = business_unit.Description;
                            businessUnitFromList.Count = business_unit.Employees.Count;

                            // The caller checks for DialogResult true to decide whether
                            // businessUnitFromList now holds a saved unit.
                            DialogResult = true;
                            Close();
                        }
                        else
                        {
                            // The row no longer exists, so the dialog closes without DialogResult
                            // true and the caller applies nothing.
                            Close();
                            log.Error("ConfirmButton_Click", UserService.username, $"Business unit id:{businessUnitFromList?.Id}", "Unit do not exist in db", null);
                            return;
                        }
                    }
                    else
                    {
                        BusinessUnit business_unit = new BusinessUnit() {
                            Name = model.Name,
                            Description = model.Description
                        };
                        db.BusinessUnits.Add(business_unit);
                        db.SaveChanges();

                        // Id is read after SaveChanges has run the insert, so the new list item
                        // carries the key that was stored for the row.
                        businessUnitFromList = new BusinessUnitItemViewModel()
                        {
                            Id = business_unit.Id,
                            Name = business_unit.Name,
                            Description = business_unit.Description,
                            Count = 0,
                        };

                        DialogResult = true;
                        Close();
                    }
                    log.Info("ConfirmButton_Click", UserService.username, $"Business unit id:{businessUnitFromList?.Id}", "Success");
                }
                else
                {
                    log.Error("ConfirmButton_Click", UserService.username, $"Business unit id:{businessUnitFromList?.Id}", "Not valid model", null);
                }
            }
            catch (Exception ex)
            {
                log.Error("ConfirmButton_Click", UserService.username, $"Business unit id:{businessUnitFromList?.Id}", "", ex);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // No DialogResult is set, so the caller treats a cancel like any other result that is
            // not true.
            Close();
            log.Info("CancelButton_Click", UserService.username, null, "Success");
        }
    }
}
