/*
 * Edits an existing work position or creates a new one in a modal form. Window_Loaded checks the
 * WorkPositionsRegister claim, then binds the form either to a WorkPositionViewModel read from the
 * row whose id matches workPositionFromList or, in add mode, to an empty one. ConfirmButton_Click
 * saves the validated model by updating that row or inserting a new one. It then sets DialogResult
 * to true and leaves the saved values in workPositionFromList for the caller to read after
 * ShowDialog returns.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WorkingHours.DAL;
using WorkingHours.Models;
using WorkingHours.Resources;
using WorkingHours.Services;
using WorkingHours.ViewModels;

namespace WorkingHours.Views
{
    /// <summary>
    /// Interaction logic for WorkPositionWindow.xaml
    /// </summary>
    public partial class WorkPositionWindow : Window
    {
        private readonly LoggerService log =  new LoggerService(log4net.LogManager.GetLogger("WorkPositionWindow"));
        /// <summary>
        /// One context per window, so the entity fetched in ConfirmButton_Click is tracked, and
        /// changing its properties before SaveChanges is what writes the update.
        /// </summary>
        private WorkingHoursDBContext db = new WorkingHoursDBContext();

        /// <summary>
        /// Set by the caller before ShowDialog: a nonzero Id means edit, and null or Id 0 means
        /// add. After a confirmed save it holds the item the caller should show.
        /// </summary>
        public WorkPositionItemViewModel workPositionFromList;

        public WorkPositionWindow()
        {
            InitializeComponent();
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without the claim the window closes during loading, logs a warning and binds no
                // form model.
                if (!UserService.Claims.Contains(UserClaimType.WorkPositionsRegister))
                {
                    Close();
                    log.Warn("Window_Loaded", UserService.username, null, "Unauthorized");
                    return;
                }

                if (workPositionFromList != null && workPositionFromList.Id != 0)
                {
                    // Only Name and Description are projected, so the form model carries no id;
                    // the id stays on workPositionFromList. A missing row gives a null
                    // DataContext, which ConfirmButton_Click then logs as an invalid model.
                    WorkPosition_fm.DataContext = db.WorkPositions
                        .Where(wp => wp.Id == workPositionFromList.Id)
                        .Select(wp => new WorkPositionViewModel
                        {
                            Name = wp.Name,
                            Description = wp.Description
                        }).FirstOrDefault();
                }
                else
                {
                    WorkPosition_fm.DataContext = new WorkPositionViewModel();
                }
                    

                log.Info("Window_Loaded", UserService.username, $"Work position id:{workPositionFromList?.Id}", "Success");
            }
            catch(Exception ex)
            {
                log.Error("Window_Loaded", UserService.username, $"Work position id:{workPositionFromList?.Id}", "", ex);
            }
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var model = (WorkPositionViewModel)WorkPosition_fm.DataContext;
                if(model != null && model.IsValid == true)
                {
                    if (workPositionFromList != null && workPositionFromList.Id != 0)
                    {
                        var workPosition = db.WorkPositions.Where(wp => wp.Id == workPositionFromList.Id)
                            .FirstOrDefault();

                        // The row may have been deleted since loading; the window then closes with
                        // DialogResult unset, so the caller leaves its list alone.
                        if(workPosition == null)
                        {
                            Close();
                            log.Error("ConfirmButton_Click", UserService.username, $"Work position id:{workPositionFromList?.Id}", "Work position do not exist in db");
                            return;
                        }

                        workPosition.Name = model.Name;
                        workPosition.Description = model.Description;

                        db.SaveChanges();

                        // Writing onto the caller's own item is how the edit reaches the list
                        // window; Count is refreshed from the entity's Employees collection.
                        workPositionFromList.Id = workPosition.Id;
                        workPositionFromList.Name = workPosition.Name;
                        workPositionFromList.Description = workPosition.Description;
                        workPositionFromList.Count = workPosition.Employees.Count;

                        DialogResult = true;

                        Close();
                    }
                    else
                    {
                        var saved = new WorkPosition()
                        {
                            Name = model.Name,
                            Description = model.Description
                        };

                        db.WorkPositions.Add(saved);

                        db.SaveChanges();

                        // A new item replaces the reference, using the Id read back from the
                        // entity after SaveChanges; Count is 0 because a new position has no
                        // employees.
                        workPositionFromList = new WorkPositionItemViewModel()
                        {
                            Id = saved.Id,
                            Name = saved.Name,
                            Description = saved.Description,
                            Count = 0
                        };

                        DialogResult = true;

                        Close();
                    }
                    log.Info("ConfirmButton_Click", UserService.username, $"Work position id:{workPositionFromList?.Id}", "Success");
                }
                else
                {
                    log.Error("ConfirmButton_Click", UserService.username, $"Work position id:{workPositionFromList?.Id}", "Not valid model");
                }
            }
            catch(Exception ex)
            {
                log.Error("ConfirmButton_Click", UserService.username, $"Work position id:{workPositionFromList?.Id}", "", ex);
            }
        }


       

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
            log.Info("CancelButton_Click", UserService.username, $"Work position id:{workPositionFromList?.Id}", "Success");
        }

        
    }
}
