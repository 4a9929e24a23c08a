/*
 * Shows the controllers register to users with the ControllersRegister claim and lets them add,
 * edit or delete controllers. Loading projects each controller entity into a
 * ControllerItemViewModel, highest Id first, inside an ObservableCollection that becomes the
 * DataContext, so inserts and removals on that collection show up in the grid. Add and Change open
 * a ControllerWindow dialog and act only when it returns true. Remove deletes the entity through
 * this window's context, tells App.RemoveController, then drops the row. The Remove and Change
 * buttons are enabled only while a row is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using WorkingHours.DAL;
using WorkingHours.Models;
using WorkingHours.Resources;
using WorkingHours.Services;
using WorkingHours.ViewModels;

namespace WorkingHours.Views
{
    /// <summary>
    /// Interaction logic for ControllersWindow.xaml
    /// </summary>
    public partial class ControllersWindow : Window
    {
        private readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger(nameof(ControllersWindow)));
        /// <summary>
        /// Used by Window_Loaded for the list and by RemoveButton_Click for deleting; disposed when
        /// the window closes.
        /// </summary>
        WorkingHoursDBContext db = new WorkingHoursDBContext();
        /// <summary>
        /// Holds the collection bound as DataContext; Add inserts into it and Remove deletes from
        /// it.
        /// </summary>
        private readonly ControllersViewModel controllers = new ControllersViewModel();

        public ControllersWindow()
        {
            InitializeComponent();
            Closed += (sender, e) => db.Dispose();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!UserService.Claims.Contains(UserClaimType.ControllersRegister))
                {
                    Close();
                    log.Warn(nameof(Window_Loaded), UserService.username, null, "Unauthorized");
                    return;
                }

                controllers.Controllers = new System.Collections.ObjectModel.ObservableCollection<ControllerItemViewModel>();
                foreach (var item in db.Controllers.Select(c => new ControllerItemViewModel()
                {
                    Id = c.Id,
                    Name = c.Name,
                    Type = c.Type,
                    InterfaceType = c.InterfaceType,
                    NodeId = c.NodeId,
                    SerialPort = c.SerialPort,
                    IpAddressAndPort = c.IpAddress + ":" + c.IpPort,
                    DnsUrlAndPort = c.DnsUrl + ":" + c.DnsPort,
                    Active = c.Active,
                }).OrderByDescending(c => c.Id).ToList())
                {
                    controllers.Controllers.Add(item);
                }
                // The DataContext is the collection itself, not the ControllersViewModel wrapper.
                this.DataContext = controllers.Controllers;

                log.Info(nameof(Window_Loaded), UserService.username, null, "Success");
            }
            catch (Exception ex)
            {
                log.Error(nameof(Window_Loaded), UserService.username, null, "", ex);
            }
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var controllerwindow = new ControllerWindow()
                {
                    Title = Registers.Controller_Title_Add
                };
                log.Info(nameof(AddButton_Click), UserService.username, null, "Success: Before");
                // ShowDialog blocks until the dialog closes; the row added afterwards is whatever
                // the dialog leaves in controllerFromList.
                _ = controllerwindow.ShowDialog();
                // A null or false DialogResult adds nothing and is only logged as a warning.
                if (controllerwindow.DialogResult.HasValue && controllerwindow.DialogResult.Value)
                {
                    controllers.Controllers.Insert(0, controllerwindow.controllerFromList);
                    log.Info(nameof(AddButton_Click), UserService.username, null, "Success: After");
                }
                else
                {
                    log.Warn(nameof(AddButton_Click), UserService.username, "Dialog result:" + controllerwindow.DialogResult, "Dialog result not true");
                }
            }
            catch (Exception ex)
            {
                log.Error(nameof(AddButton_Click), UserService.username, null, "", ex);
            }
        }

        private void ChangeButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Controllers_dg.SelectedItem is ControllerItemViewModel item)
                {
                    // The dialog receives the same view model object the grid shows, not a copy.
                    var controllerWindow = new ControllerWindow()
                    {
                        Title = Registers.Controller_Title_Chnage,
                        controllerFromList = item
                    };
                    _ = controllerWindow.ShowDialog();
                    if (controllerWindow.DialogResult.HasValue && controllerWindow.DialogResult.Value)
                    {
                        // ContainerFromIndex returns null when no row container exists for that
                        // index, so the flash is skipped and a warning is logged.
                        if (Controllers_dg.ItemContainerGenerator.ContainerFromIndex(Controllers_dg.SelectedIndex) is DataGridRow row)
                        {
                            // Clearing the selection also runs Controllers_dg_SelectionChanged,
                            // which disables Remove and Change.
                            Controllers_dg.UnselectAll();
                            // The target colour is read from the row's current brush before it is
                            // replaced, so red fades back to the original over one second; a
                            // background that is not a SolidColorBrush makes the cast throw, and
                            // the catch logs it.
                            var colorAnimation = new ColorAnimation
                            {
                                To = ((SolidColorBrush)row.Background).Color,
                                Duration = new Duration(TimeSpan.FromSeconds(1)),
                            };
                            row.Background = new SolidColorBrush(Colors.Red);
                            row.Background.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation);
                        }
                        else
                        {
                            log.Warn(nameof(ChangeButton_Click), UserService.username, $"Item id:{item.Id}", "Controllers_dg is null");
                        }
                    }
                    else
                    {
                        log.Warn(nameof(ChangeButton_Click), UserService.username, "Dialog result:" + controllerWindow.DialogResult, "Dialog result not true");
                    }
                }
                else
                {
                    log.Error(nameof(ChangeButton_Click), UserService.username, $"Selected index:{Controllers_dg.SelectedIndex}", "Not a valid model");
                }
            }
            catch (Exception ex)
            {
                log.Error(nameof(ChangeButton_Click), UserService.username, $"Selected index:{Controllers_dg.SelectedIndex}", "", ex);
            }
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Controllers_dg.SelectedItem is ControllerItemViewModel item)
                {
                    // The entity is looked up by the view model's Id in this window's context,
                    // since grid rows are projections, not entities.
                    var controller = db.Controllers.FirstOrDefault(c => c.Id == item.Id);
                    if (controller != null)
                    {
                        if (ConfirmationWindow.Show(new ConfirmationViewModel()
                        {
                            Title = Registers.Controllers_Modal_RemoveController_Title,
                            Content = Registers.Controllers_Modal_RemoveController_Content + controller.Name,
                            Confirm = Registers.Controllers_Modal_RemoveController_YesBtn,
                            Cancel = Registers.Controllers_Modal_RemoveController_NoBtn
                        }))
                        {
                            db.Controllers.Remove(controller);
                            db.SaveChanges();
                            // The steps run in order: delete and save first, then notify App and
                            // drop the row; if SaveChanges throws, the catch logs it, the row
                            // stays and App is not told.
                            App.RemoveController(controller, null);
                            _ = controllers.Controllers.Remove(item);
                            log.Info(nameof(RemoveButton_Click), UserService.username, $"Item id:{item.Id}", "Success");
                        }
                        else
                        {
                            log.Info(nameof(RemoveButton_Click), UserService.username, $"Item id:{item.Id}", "Canceled");
                        }
                    }
                    else
                    {
                        log.Error(nameof(RemoveButton_Click), UserService.username, $"Item id:{item.Id}", "Controller do not exist in db");
                    }
                }
                else
                {
                    log.Error(nameof(RemoveButton_Click), UserService.username, $"Selected index:{Controllers_dg.SelectedIndex}", "Not valid model");
                }
            }
            catch (Exception ex)
            {
                log.Error(nameof(RemoveButton_Click), UserService.username, $"Selected index:{Controllers_dg.SelectedIndex}", "", ex);
            }
        }

        private void Controllers_dg_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any selection that is not a ControllerItemViewModel, including no selection at index
            // -1, disables both buttons.
            if (Controllers_dg.SelectedItem is ControllerItemViewModel item && item != null)
            {
                Remove_btn.IsEnabled = true;
                Change_btn.IsEnabled = true;
                log.Info(nameof(Controllers_dg_SelectionChanged), UserService.username, $"Item id:{item.Id}", "Selected");
            }
            else
            {
                Remove_btn.IsEnabled = false;
                Change_btn.IsEnabled = false;
                log.Info(nameof(Controllers_dg_SelectionChanged), UserService.username, $"Selected index:{Controllers_dg.SelectedIndex}", "Not selected");
            }
        }
    }
}
