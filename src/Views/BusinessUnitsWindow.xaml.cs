/*
 * Lists every business unit with its employee count and lets the user add, edit, delete and drill
 * into them. Window_Loaded fills an observable collection with the highest Id first and makes it
 * the window's DataContext. The add and edit buttons open BusinessUnitWindow modally, then patch
 * that collection from the dialog's businessUnitFromList instead of reloading it. Deletion goes
 * through this window's own context and is refused while the unit still has employees. A
 * double-click opens the employee list filtered to the selected unit.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Input;
using WorkingHours.DAL;
using WorkingHours.Resources;
using WorkingHours.Services;
using WorkingHours.ViewModels;
using WorkingHours.Models;

namespace WorkingHours.Views
{
    /// <summary>
    /// Логика взаимодействия для BusinessUnitsWindow.xaml
    /// </summary>
    public partial class BusinessUnitsWindow : Window
    {
        private readonly LoggerService log = new LoggerService(LogManager.GetLogger("BusinessUnitsWindow"));
        /// <summary>
        /// This context lives as long as the window and serves loading and removal. The edit dialog
        /// opens its own separate context.
        /// </summary>
        WorkingHoursDBContext db = new WorkingHoursDBContext();
        /// <summary>
        /// Its BusinessUnits collection becomes the DataContext, so Insert and Remove on it reach
        /// the bound list through collection-change notifications, with no reload.
        /// </summary>
        BusinessUnitsViewModel businessUnits = new BusinessUnitsViewModel();
        public BusinessUnitsWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // This is the same claim check as in the dialog: without BusinessUnitsRegister the
                // window closes and nothing is loaded.
                if (!UserService.Claims.Contains(UserClaimType.BusinessUnitsRegister))
                {
                    Close();
                    log.Warn("Window_Loaded", UserService.username, null, "Unauthorized");
                    return;
                }
                // A fresh collection is created on each load, so the DataContext set below is
                // always this new instance.
                businessUnits.BusinessUnits = new System.Collections.ObjectModel.ObservableCollection<BusinessUnitItemViewModel>();
                // Count is projected from each unit's Employees inside the query. ToList runs the
                // query once, and the results are then added to the collection one by one.
                foreach (BusinessUnitItemViewModel unit in (from bu in db.BusinessUnits
                                                            select new BusinessUnitItemViewModel()
                                                            {
                                                                Id = bu.Id,
                                                                Name = bu.Name,
                                                                Description = bu.Description,
                                                                Count = bu.Employees.Count,
                                                            }).OrderByDescending(bu => bu.Id).ToList())
                {
                    businessUnits.BusinessUnits.Add(unit);
                }
                DataContext = businessUnits.BusinessUnits;
                log.Info("Window_Loaded", UserService.username, null, "Success");
            }
            catch (Exception ex)
            {
                log.Error("Window_Loaded", UserService.username, null, "", ex);
            }
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Leaving businessUnitFromList unset puts the dialog in create mode.
                BusinessUnitWindow wnd = new BusinessUnitWindow()
                {
                    Title = Registers.BusinessUnits_Title_Add,
                };

                log.Info("AddButton_Click", UserService.username, null, "Success: Before");
                wnd.ShowDialog();
                if (wnd.DialogResult == true)
                {
                    // The item returned by the dialog goes to the top of the list, in keeping with
                    // the descending Id order from Window_Loaded. Nothing is added when the dialog
                    // was cancelled or failed.
                    businessUnits.BusinessUnits.Insert(0, wnd.businessUnitFromList);
                    log.Info("AddButton_Click", UserService.username, null, "Success: After");
                }
                else
                {
                    log.Warn("AddButton_Click", UserService.username, "Dialog result:" + wnd.DialogResult, "Dialog result not true");
                }

            }
            catch (Exception ex)
            {
                log.Error("AddButton_Click", UserService.username, null, "", ex);
            }
        }

        private void ChangeButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BusinessUnitItemViewModel model = Units_dg.SelectedItem as BusinessUnitItemViewModel;
                if (model != null)
                {
                    // Passing the selected item itself means the dialog writes the saved values
                    // straight into the object the grid shows, so nothing has to be replaced here.
                    BusinessUnitWindow wnd = new BusinessUnitWindow()
                    {
                        Title = Registers.BusinessUnits_Title_Change,
                        businessUnitFromList = model
                    };
                    log.Info("ChangeButton_Click", UserService.username, $"Item id:{model.Id}", "Success: Before");
                    wnd.ShowDialog();
                    if (wnd.DialogResult == true)
                    {
                        // ContainerFromIndex returns null when no row element exists for that
                        // index, for example when the row is scrolled out of view. That case is
                        // only logged.
                        var row = Units_dg.ItemContainerGenerator.ContainerFromIndex(Units_dg.SelectedIndex) as DataGridRow;
                        if (row != null)
                        {
                            // Clearing the selection raises SelectionChanged, which disables
                            // Change and Remove until another row is picked.
                            Units_dg.UnselectAll();
                            // Flashes the edited row: its brush is set to red and then animated
                            // back to its earlier color over one second.
                            var anim = new ColorAnimation();
                            // The target color is read before the background is replaced. The cast
                            // throws if the row's background is not a SolidColorBrush, and the
                            // catch below logs that.
                            anim.To = ((SolidColorBrush)(row.Background)).Color;
                            anim.Duration = new Duration(TimeSpan.FromSeconds(1));
                            row.Background = new SolidColorBrush(Colors.Red);
                            row.Background.BeginAnimation(SolidColorBrush.ColorProperty, anim);
                            row.Background.BeginAnimation(SolidColorBrush.ColorProperty, anim);
                            row.Background.BeginAnimation(SolidColorBrush.ColorProperty, anim);
                            log.Info("ChangeButton_Click", UserService.username, $"Item id:{model.Id}", "Success: After");
                        }
                        else
                        {
                            log.Warn("ChangeButton_Click", UserService.username, $"Item id:{model.Id}", "Units_dg is null");
                        }
                    }
                    else
                    {
                        log.Warn("ChangeButton_Click", UserService.username, "Dialog result:" + wnd.DialogResult, "Dialog result not true");
                    }
                }
                else
                {
                    log.Error("ChangeButton_Click", UserService.username, $"Selected index:{Units_dg.SelectedIndex}", "Not valid model", null);
                }
            }
            catch (Exception ex)
            {
                log.Error("ChangeButton_Click", UserService.username, $"Selected index:{Units_dg.SelectedIndex}", "", ex);
            }
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BusinessUnitItemViewModel model = Units_dg.SelectedItem as BusinessUnitItemViewModel;
                if (model != null)
                {
                    // Include loads the unit's employees together with it, so the count check
                    // below works on the loaded collection.
                    BusinessUnit bu = (from b in db.BusinessUnits
                                        where b.Id == model.Id
                                        select b).Include(b => b.Employees).FirstOrDefault();
                    if (bu != null)
                    {
                        // A unit that still has employees is never deleted; the user only sees an
                        // information dialog.
                        if (bu.Employees.Count > 0)
                        {
                            InformationWindow.Show(new InformationViewModel()
                            {
                                Title = Registers.BusinessUnits_Modal_CantRemoveBusinessUnit_Title,
                                Content = Registers.BusinessUnits_Modal_CantRemoveBusinessUnit_Content,
                                Confirm = Registers.BusinessUnits_Modal_CantRemoveBusinessUnit_Btn
                            });
                            log.Warn("RemoveButton_Click", UserService.username, $"Item id:{model.Id}", "Employees exists in unit");
                        }
                        else
                        {
                            // Deletion goes ahead only if the confirmation dialog returns true.
                            // The unit's name is appended to the prompt text.
                            if (ConfirmationWindow.Show(new ConfirmationViewModel()
                            {
                                Title = Registers.BusinessUnits_Modal_RemoveBusinessUnit_Title,
                                Content = Registers.BusinessUnits_Modal_RemoveBusinessUnit_Content + bu.Name,
                                Confirm = Registers.BusinessUnits_Modal_RemoveBusinessUnit_YesBtn,
                                Cancel = Registers.BusinessUnits_Modal_RemoveBusinessUnit_NoBtn
                            }))
                            {
                                // The database row is removed first, and the grid item only after
                                // SaveChanges succeeds. If the save throws, the list stays as it
                                // was and the catch logs the error.
                                db.BusinessUnits.Remove(bu);
                                db.SaveChanges();
                                businessUnits.BusinessUnits.Remove(model);
                                log.Info("RemoveButton_Click", UserService.username, $"Item id:{model.Id}", "Success");
                            }
                            else
                            {
                                log.Info("RemoveButton_Click", UserService.username, $"Item id:{model.Id}", "Canceled");
                            }
                        }
                    }
                    else
                    {
                        log.Error("RemoveButton_Click", UserService.username, $"Item id:{model.Id}", "Unit do not exist in db", null);
                    }
                }
                else
                {
                    log.Error("RemoveButton_Click", UserService.username, $"Selected index:{Units_dg.SelectedIndex}", "Not valid model", null);
                }
            }
            catch (Exception ex)
            {
                log.Error("RemoveButton_Click", UserService.username, $"Selected index:{Units_dg.SelectedIndex}", "", ex);
            }
        }

        private void Units_dg_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Change and Remove need a selected item, so they are enabled only while SelectedItem
            // is a BusinessUnitItemViewModel.
            BusinessUnitItemViewModel model = Units_dg.SelectedItem as BusinessUnitItemViewModel;
            if (model != null)
            {
                Remove_btn.IsEnabled = true;
                Change_btn.IsEnabled = true;
                log.Info("Units_dg_SelectionChanged", UserService.username, $"Item id:{model.Id}", "Selected");
            }
            else
            {
                Remove_btn.IsEnabled = false;
                Change_btn.IsEnabled = false;
                log.Info("Units_dg_SelectionChanged", UserService.username, $"Selected index:{Units_dg.SelectedIndex}", "Not selected");
            }
        }

        private void Units_dg_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                BusinessUnitItemViewModel model = Units_dg.SelectedItem as BusinessUnitItemViewModel;
                if (model != null)
                {
                    // Opens the employee list filtered by this unit's Id, with the unit's name
                    // appended to the title. ShowDialog blocks until that window closes, and the
                    // success log comes after that.
                    EmployeesListWindow wnd = new EmployeesListWindow()
                    {
                        Title = Registers.BusinessUnits_Title_EmployeesList + model.Name,
                        listType = EmployeesListType.BusinessUnit,
                        listId = model.Id,
                    };
                    wnd.ShowDialog();
                    log.Info("Units_dg_DoubleClick", UserService.username, $"Item id:{model.Id}", "Success");
                }
                else
                {
                    log.Error("Units_dg_DoubleClick", UserService.username, $"Selected index:{Units_dg.SelectedIndex}", "Not a valid model", null);
                }
            }
            catch (Exception ex)
            {
                log.Error("Units_dg_DoubleClick", UserService.username, $"Selected index:{Units_dg.SelectedIndex}", "", ex);
            }
        }
    }
}
