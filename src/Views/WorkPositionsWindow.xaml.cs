/*
 * Lists every work position with its employee count, highest id first, and drives the add, change,
 * remove and drill-down actions on them. Window_Loaded checks the claim and fills the
 * ObservableCollection held by workPositions, which becomes the DataContext, so later inserts and
 * removals show in the grid without reloading. Add and Change open WorkPositionWindow modally and
 * act only on a true DialogResult: Add inserts the returned item at the top, while Change relies
 * on the item having been edited in place and then flashes its row. Remove deletes a position only
 * when it has no employees and the user confirms, from both the database and the collection.
 * Selection enables the change and remove buttons, and a double-click opens the employee list for
 * the selected position.
 */
using System;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows.Media.Animation;


using WorkingHours.Services;
using WorkingHours.DAL;
using WorkingHours.ViewModels;
using WorkingHours.Models;
using WorkingHours.Resources;
using System.Data.Entity;
using System.Windows.Input;

namespace WorkingHours.Views
{
    /// <summary>
    /// Interaction logic for WorkPositionsWindow.xaml
    /// </summary>
    public partial class WorkPositionsWindow : Window
    {
        private readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger("WorkPositionsWindow"));
        /// <summary>
        /// A separate context instance from the one each WorkPositionWindow creates; the two share
        /// no tracked entities.
        /// </summary>
        private WorkingHoursDBContext db = new WorkingHoursDBContext();


        /// <summary>
        /// Holds the collection bound to the grid; Window_Loaded gives it a fresh
        /// ObservableCollection each time it runs.
        /// </summary>
        private WorkPositionsViewModel workPositions = new WorkPositionsViewModel();


        public WorkPositionsWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!UserService.Claims.Contains(UserClaimType.WorkPositionsRegister))
                {
                    Close();
                    log.Warn("Window_Loaded", UserService.username, null, "Unauthorized");
                    return;
                }

                workPositions.WorkPositions = new ObservableCollection<WorkPositionItemViewModel>();

                // The projection, including the per-row employee count, runs as one database
                // query; sorting by descending Id puts the highest id on top, the same place
                // AddButton_Click inserts new items.
                var query = db.WorkPositions
                        .Select(wp => new WorkPositionItemViewModel()
                        {
                            Id = wp.Id,
                            Name = wp.Name,
                            Description = wp.Description,
                            Count = wp.Employees.Count
                        }).OrderByDescending(wp => wp.Id).ToList();

                // Items are added to the ObservableCollection rather than replacing it, so the
                // grid bound to it receives change notifications for later edits of the list.
                query.ForEach(o => workPositions.WorkPositions.Add(o));

                // The collection itself, not the view model, is the DataContext, so the grid binds
                // straight to the list.
                DataContext = workPositions.WorkPositions;

                log.Info("Window_Loaded", UserService.username, null, "Success");
            }
            catch(Exception ex)
            {
                log.Error("Window_Loaded", UserService.username, null, "", ex);
            }
        }
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WorkPositionWindow window = new WorkPositionWindow()
                {
                    Title = Registers.WorkPosition_Title_Add,
                    
                };
                log.Info("AddButton_Click", UserService.username, null, "Success: Before");
                window.ShowDialog();

                // DialogResult is a nullable bool; comparing with true treats both false and null
                // (closed without confirming) as cancelled.
                if(window.DialogResult == true)
                {
                    // Index 0 keeps the new item at the top, consistent with the descending-id
                    // order of the initial load.
                    workPositions.WorkPositions.Insert(0, window.workPositionFromList);
                    log.Info("AddButton_Click", UserService.username, "New work position:"+window.workPositionFromList.ToString(), "Success: After");
                }
                else
                {
                    log.Warn("AddButton_Click", UserService.username, "Dialog result:"+window.DialogResult, "Dialog result not true");
                }
            }
            catch(Exception ex)
            {
                log.Error("AddButton_Click", UserService.username, null, "", ex);
            }
        }

        private void ChangeButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The type pattern covers both no selection and a selected object that is not a
                // list item.
                if(Positions_dg.SelectedItem is WorkPositionItemViewModel item)
                {
                    WorkPositionWindow window = new WorkPositionWindow()
                    {
                        Title = Registers.WorkPosition_Title_Change,
                        
                        workPositionFromList = item
                    };
                    log.Info("ChangeButton_Click", UserService.username, $"Item id:{item.Id}", "Success: Before");
                    window.ShowDialog();

                    if (window.DialogResult == true)
                    {
                        // ContainerFromIndex returns null when no row container has been generated
                        // for that index, for example when virtualization has not realized it;
                        // then only a warning is logged and no flash is shown.
                        DataGridRow row = Positions_dg.ItemContainerGenerator.ContainerFromIndex(Positions_dg.SelectedIndex) as DataGridRow;
                        if(row != null)
                        {
                            // Clearing the selection also raises SelectionChanged, which disables
                            // the Change and Remove buttons.
                            Positions_dg.UnselectAll();

                            ColorAnimation animation = new ColorAnimation();
                            // The target is the row's current background colour, captured before
                            // the brush is replaced; a background that is not a SolidColorBrush
                            // makes this cast throw, and the catch logs it.
                            animation.To = ((SolidColorBrush)row.Background).Color;
                            animation.Duration = new Duration(TimeSpan.FromSeconds(1));
                            // A new red brush replaces the original, and the animation fades it
                            // from red back to the captured colour over one second.
                            row.Background = new SolidColorBrush(Colors.Red);
                            row.Background.BeginAnimation(SolidColorBrush.ColorProperty, animation);
                            row.Background.BeginAnimation(SolidColorBrush.ColorProperty, animation);
                            row.Background.BeginAnimation(SolidColorBrush.ColorProperty, animation);

                            log.Info("ChangeButton_Click", UserService.username, $"Item id:{item.Id}", "Success: After");
                        }
                        else
                        {
                            log.Warn("ChangeButton_Click", UserService.username, $"Item id:{item.Id}", "Positions_dg is null");
                        }
                    }
                    else
                    {
                        log.Warn("ChangeButton_Click", UserService.username, "Dialog result:" + window.DialogResult, "Dialog result not true");
                    }
                }
                else
                {
                    log.Error("ChangeButton_Click", UserService.username, $"Selected index:{Positions_dg.SelectedIndex}", "Not valid model");
                }
            }
            catch(Exception ex)
            {
                log.Error("ChangeButton_Click", UserService.username, $"Selected index:{Positions_dg.SelectedIndex}", "", ex);
            }
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if(Positions_dg.SelectedItem is WorkPositionItemViewModel item)
                {
                    // Include loads Employees in the same query, so the Count check below reads
                    // the employees actually stored for the position.
                    var workPosition = db.WorkPositions.Include(wp => wp.Employees).FirstOrDefault(wp => wp.Id == item.Id);
                    if (workPosition != null)
                    {
                        // A position that still has employees is never deleted; the user gets an
                        // information dialog instead.
                        if (workPosition.Employees.Count > 0)
                        {
                            InformationWindow.Show(new InformationViewModel()
                            {
                                Title = Registers.WorkPositions_Modal_CantRemoveWorkPosition_Title,
                                Content = Registers.WorkPositions_Modal_CantRemoveWorkPosition_Content,
                                Confirm = Registers.WorkPositions_Modal_CantRemoveWorkPosition_Btn
                            });
                            log.Warn("RemoveButton_Click", UserService.username, $"Item id:{item.Id}", "Employees exists in work position");
                            return;
                        }
                        else
                        {
                            // ConfirmationWindow.Show blocks until the dialog closes and returns
                            // true only when its confirm button was pressed.
                            if (ConfirmationWindow.Show(new ConfirmationViewModel()
                            {
                                Title = Registers.WorkPositions_Modal_RemoveWorkPosition_Title,
                                Content = Registers.WorkPositions_Modal_RemoveWorkPosition_Content + workPosition.Name,
                                Confirm = Registers.WorkPositions_Modal_RemoveWorkPosition_YesBtn,
                                Cancel = Registers.WorkPositions_Modal_RemoveWorkPosition_NoBtn
                            }))
                            {
                                // The database delete comes first; if SaveChanges throws, the
                                // catch logs it and the item stays in the grid.
                                db.WorkPositions.Remove(workPosition);
                                db.SaveChanges();
                                workPositions.WorkPositions.Remove(item);
                                log.Info("RemoveButton_Click", UserService.username, $"Item id:{item.Id}", "Success");
                            }
                            else
                            {
                                log.Info("RemoveButton_Click", UserService.username, $"Item id:{item.Id}", "Canceled");
                            }
                        }
                       
                    }
                    else
                    {
                        log.Error("RemoveButton_Click", UserService.username, $"Item id:{item.Id}", "Work position do not exist in db");
                    }
                }
                else
                {
                    log.Error("RemoveButton_Click", UserService.username, $"Selected index:{Positions_dg.SelectedIndex}", "Not valid model");
                }
            }
            catch(Exception ex)
            {
                log.Error("RemoveButton_Click", UserService.username, $"Selected index:{Positions_dg.SelectedIndex}", "", ex);
            }
        }


        private void Positions_dg_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Both buttons follow the selection: they are enabled only while a list item is
            // selected.
            if(Positions_dg.SelectedItem is WorkPositionItemViewModel item)
            {
                Remove_btn.IsEnabled = true;
                Change_btn.IsEnabled = true;
                log.Info("Positions_dg_SelectionChanged", UserService.username, $"Item id:{item.Id}", "Selected");
            }
            else
            {
                Remove_btn.IsEnabled = false;
                Change_btn.IsEnabled = false;
                log.Info("Positions_dg_SelectionChanged", UserService.username, $"Selected index:{Positions_dg.SelectedIndex}", "not selected");
            }
        }

        /// <summary>
        /// Opens the employee list filtered to the selected position through listType and listId;
        /// it reads SelectedItem, so a double-click anywhere in the grid uses whatever row is
        /// currently selected.
        /// </summary>
        private void Positions_dg_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                WorkPositionItemViewModel item = Positions_dg.SelectedItem as WorkPositionItemViewModel;
                if (item != null)
                {
                    EmployeesListWindow window = new EmployeesListWindow
                    {
                        Title = Registers.WorkPositions_Title_EmployeesList + item.Name,

                        listType = EmployeesListType.WorkPosition,
                        listId = item.Id
                    };

                    window.ShowDialog();

                    log.Info("Positions_dg_DoubleClick", UserService.username, $"Item id:{item.Id}", "Success");
                }
                else
                {
                    log.Error("Positions_dg_DoubleClick", UserService.username, $"Selected index:{Positions_dg.SelectedIndex}", "Not a valid model");
                }
            }
            catch(Exception ex)
            {
                log.Error("Positions_dg_DoubleClick", UserService.username, $"Selected index:{Positions_dg.SelectedIndex}", "", ex);
            }
        }
    }
}
