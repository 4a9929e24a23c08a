/*
 * Lets a user who holds the EmployeesRegister claim choose which employed staff are linked to a
 * controller. On load the controllers are loaded into the context's local cache and bound to the
 * list box. Picking one rebuilds the employee grid as new view models, each marked Selected when
 * the employee's card already lists that controller. All and None rebuild the same grid with every
 * row checked or unchecked. Save walks the grid rows, adds or removes the controller on each
 * employee's card through the one context this window owns, and commits everything with a single
 * SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text;
using System.Windows;
using WorkingHours.DAL;
using WorkingHours.Models;
using WorkingHours.Resources;
using WorkingHours.Services;
using WorkingHours.ViewModels;

namespace WorkingHours.Views
{
    /// <summary>
    /// Interaction logic for ControllersEmployeesWindow.xaml
    /// </summary>
    public partial class ControllersEmployeesWindow : Window
    {
        private readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger(nameof(ControllersEmployeesWindow)));
        /// <summary>
        /// Every handler shares this one context, so card links changed in Save are tracked here
        /// until SaveChanges, and the list box shows entities from this same context.
        /// </summary>
        WorkingHoursDBContext db = new WorkingHoursDBContext();

        public ControllersEmployeesWindow()
        {
            InitializeComponent();
            // The context is disposed only on Closed, not after loading, because the list box
            // stays bound to db.Controllers.Local for as long as the window is open.
            Closed += (sender, e) => db.Dispose();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without the claim the window closes before anything is loaded, and the return
                // skips the query and the success log.
                if (!UserService.Claims.Contains(UserClaimType.EmployeesRegister))
                {
                    Close();
                    log.Warn(nameof(Window_Loaded), UserService.username, null, "Unauthorized");
                    return;
                }

                // Load fills the local cache, and binding to Local makes the list box items the
                // tracked Controller entities, which SaveButton_Click then reads through
                // SelectedItem.
                db.Controllers.Load();
                Controllers_lb.ItemsSource = db.Controllers.Local;

                log.Info(nameof(Window_Loaded), UserService.username, null, "Success");
            }
            catch (Exception ex)
            {
                log.Error(nameof(Window_Loaded), UserService.username, null, "", ex);
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Save needs both a grid already built as a List by a selection change, All or
                // None, and a selected controller; otherwise it only logs and nothing is written.
                if (Employees_dg.ItemsSource is List<ControllerEmployeesViewModel> items && Controllers_lb.SelectedItem is Controller controller)
                {

                    int controllerId = controller.Id;
                    // The limit comes from the attribute on the controller's Type value; for
                    // example, with a limit of 4 a checked employee at position 5 is rejected and
                    // one at position 4 is linked.
                    int maxPosition = controller.Type.GetAttribute<ControllerMaxPositionAttribute>().MaxPosition;

                    List<ControllerEmployeesViewModel> notValidControllerPositionEmployees = new List<ControllerEmployeesViewModel>();
                    foreach (ControllerEmployeesViewModel employeeItem in items)
                    {
                        // Grid rows are plain view models, so each employee is fetched again by
                        // Id; a null result means the row no longer matches a database record, and
                        // that row is only logged.
                        Employee employee = db.Employees
                            .FirstOrDefault(em => em.Id == employeeItem.Id);
                        if (employee != null)
                        {
                            if (employeeItem.Selected)
                            {
                                // A rejected row is unchecked in the view model and skipped with
                                // continue, so that employee's card links are neither added nor
                                // removed.
                                if (employee.ControllerPosition > maxPosition)
                                {
                                    notValidControllerPositionEmployees.Add(employeeItem);
                                    employeeItem.Selected = false;
                                    continue;
                                }
                                // The controller is queried again by the saved id; First throws if
                                // it is gone, the catch logs it, and SaveChanges is never reached.
                                employee.Card.Controllers.Add(db.Controllers
                                    .First(c => c.Id == controllerId));
                            }
                            else
                            {
                                // Every unchecked row runs this removal, including employees that
                                // were never linked, for whom there is nothing to remove.
                                employee.Card.Controllers.Remove(db.Controllers
                                    .First(c => c.Id == controllerId));
                            }
                        }
                        else
                        {
                            log.Error(nameof(SaveButton_Click), UserService.username, $"Employee id:{employeeItem.Id}", "Employee do not exist in db");
                        }
                    }

                    // Rejected employees are listed one per line as "name : position" before
                    // saving, and the accepted changes are still saved afterwards.
                    if (notValidControllerPositionEmployees.Count > 0)
                    {
                        StringBuilder notValidInfo = new StringBuilder();
                        foreach (ControllerEmployeesViewModel n in notValidControllerPositionEmployees)
                        {
                            notValidInfo.Append($"{n.Name} : {n.ControllerPosition}\n");
                        }
                        InformationWindow.Show(new InformationViewModel()
                        {
                            Title = Employees.Employee_Modal_NoControllerPosition_Title,
                            Content = notValidInfo.ToString(),
                            Confirm = Employees.Employee_Modal_NoControllerPosition_Btn
                        });
                    }

                    // All adds and removes from the loop are committed together here, and the
                    // success message below follows even when some rows were rejected.
                    db.SaveChanges();

                    InformationWindow.Show(new InformationViewModel()
                    {
                        Title = Employees.Employee_Modal_ControllersEmployeesSaveSuccessful_Title,
                        Content = Employees.Employee_Modal_ControllersEmployeesSaveSuccessful_Content,
                        Confirm = Employees.Employee_Modal_ControllersEmployeesSaveSuccessful_Btn
                    });

                    log.Info(nameof(SaveButton_Click), UserService.username, $"Controller id:{controllerId}", "Success");
                }
                else
                {
                    log.Error(nameof(SaveButton_Click), UserService.username, null, "One or more not valid models");
                }
            }
            catch (Exception ex)
            {
                log.Error(nameof(SaveButton_Click), UserService.username, null, "", ex);
            }
        }

        private void AllButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The guard means All only works once a grid has been built by choosing a
                // controller; rebuilding the list discards any unsaved checkbox edits, and nothing
                // is written until Save.
                if (Employees_dg.ItemsSource is List<ControllerEmployeesViewModel>)
                {
                    Employees_dg.ItemsSource = db.Employees
                        .Where(em => em.Employed)
                        .Select(em => new ControllerEmployeesViewModel()
                        {
                            Id = em.Id,
                            Name = em.Name + " " + em.Surname,
                            PersonalNumber = em.PersonalNumber,
                            ControllerPosition = em.ControllerPosition,
                            Card1Part = em.Card.UseCard ? em.Card.FirstPart : 0,
                            Card2Part = em.Card.UseCard ? em.Card.SecondPart : 0,
                            Selected = true,
                            UsePin = em.Card.UsePin,
                            UseFingerprint = em.Card.UseFingerprint,
                        }).ToList();
                    log.Info(nameof(AllButton_Click), UserService.username, null, "Success");
                }
                else
                {
                    log.Error(nameof(AllButton_Click), UserService.username, null, "Not valid model");
                }
            }
            catch (Exception ex)
            {
                log.Error(nameof(AllButton_Click), UserService.username, null, "", ex);
            }
        }

        private void NoneButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same query as AllButton_Click but with every row unchecked, so a following Save
                // removes the selected controller from every employed employee's card.
                if (Employees_dg.ItemsSource is List<ControllerEmployeesViewModel>)
                {
                    Employees_dg.ItemsSource = db.Employees
                        .Where(em => em.Employed)
                        .Select(em => new ControllerEmployeesViewModel()
                        {
                            Id = em.Id,
                            Name = em.Name + " " + em.Surname,
                            PersonalNumber = em.PersonalNumber,
                            ControllerPosition = em.ControllerPosition,
                            Card1Part = em.Card.UseCard ? em.Card.FirstPart : 0,
                            Card2Part = em.Card.UseCard ? em.Card.SecondPart : 0,
                            Selected = false,
                            UsePin = em.Card.UsePin,
                            UseFingerprint = em.Card.UseFingerprint,
                        }).ToList();
                    log.Info(nameof(NoneButton_Click), UserService.username, null, "Success");
                }
                else
                {
                    log.Error(nameof(NoneButton_Click), UserService.username, null, "Not valid model");
                }
            }
            catch (Exception ex)
            {
                log.Error(nameof(NoneButton_Click), UserService.username, null, "", ex);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing raises Closed, which disposes the shared context.
            Close();
            log.Info(nameof(CloseButton_Click), UserService.username, null, "Success");
        }

        private void Controllers_lb_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if (Controllers_lb.SelectedItem is Controller controller)
                {
                    // Only employed staff are listed, so Save never changes links for anyone else;
                    // Selected is computed inside the query by checking whether the card's
                    // controllers include this controller's id, e.g. a card linked to controller 3
                    // shows checked when controller 3 is picked.
                    Employees_dg.ItemsSource = db.Employees
                        .Where(em => em.Employed)
                        .Select(em => new ControllerEmployeesViewModel()
                        {
                            Id = em.Id,
                            Name = em.Name + " " + em.Surname,
                            PersonalNumber = em.PersonalNumber,
                            ControllerPosition = em.ControllerPosition,
                            Card1Part = em.Card.UseCard ? em.Card.FirstPart : 0,
                            Card2Part = em.Card.UseCard ? em.Card.SecondPart : 0,
                            Selected = em.Card.Controllers.Any(c => c.Id == controller.Id),
                            UsePin = em.Card.UsePin,
                            UseFingerprint = em.Card.UseFingerprint,
                        }).ToList();
                    log.Info(nameof(Controllers_lb_SelectionChanged), UserService.username, $"Controller id:{controller.Id}", "Success");
                }
                else
                {
                    log.Error(nameof(Controllers_lb_SelectionChanged), UserService.username, null, "Not valid model");
                }
            }
            catch (Exception ex)
            {
                log.Error(nameof(Controllers_lb_SelectionChanged), UserService.username, null, "", ex);
            }
        }
    }
}
