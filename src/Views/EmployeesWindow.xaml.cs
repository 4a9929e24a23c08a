/*
 * Shows the employee register: on load it checks the user's claim, fills an observable collection
 * from the database, binds it as the window's data context and fills three filter selectors. A
 * filter predicate on the collection's default view combines employment status, active status,
 * name text and the three selectors; it is installed after the selectors are set up. The add and
 * change handlers open a modal EmployeeWindow and update the shared collection or flash the edited
 * row. The other buttons open modal dialogs for controllers, card sync and a printable report
 * built from the same collection. Each handler logs its outcome with the current user name and
 * catches its own exceptions.
 */
namespace WorkingHours.Views
{
    using Microsoft.Reporting.WinForms;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using WorkingHours.DAL;
    using WorkingHours.Services;
    using WorkingHours.ViewModels;

    /// <summary>
    /// Interaction logic for EmployeesWindow.xaml
    /// </summary>
    public partial class EmployeesWindow : Window
    {
        /// <summary>
        /// Logger named after this window; every handler passes its own member name and the current
        /// user name to it.
        /// </summary>
        private readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger(name: "EmployeesWindow"));
        /// <summary>
        /// One database context lives as long as the window and serves all the queries made while
        /// loading.
        /// </summary>
        private readonly WorkingHoursDBContext db = new WorkingHoursDBContext();
        /// <summary>
        /// Holds the collection that becomes the DataContext, so the grid, the filter, the add
        /// handler and the report all work on the same instance.
        /// </summary>
        private readonly EmployeesViewModel employees = new EmployeesViewModel();

        public EmployeesWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Loads the data only for users holding the EmployeesRegister claim; any other user gets
        /// the window closed and a warning logged before anything is queried.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!UserService.Claims.Contains(UserClaimType.EmployeesRegister))
                {
                    Close();
                    log.Warn(memberName: nameof(Window_Loaded), userName: UserService.username, values: null, customisedMessage: "Unauthorized");

                    return;
                }

                // A fresh collection is created on each load, so rows are never appended twice to
                // an earlier list.
                employees.Employees = new System.Collections.ObjectModel.ObservableCollection<EmployeesItemViewModel>();

                // The projection runs in the database query, joining names from the related
                // position, unit and schedule. Rows are sorted by Id descending, so the newest
                // employees come first. An employee whose card has UseCard false shows "0,0"
                // instead of the two card parts; for example parts 12 and 345 with UseCard true
                // give "12,345".
                foreach (EmployeesItemViewModel employee in db.Employees.Select(em => new EmployeesItemViewModel
                {
                    Id = em.Id,
                    FullName = em.Name + " " + em.Surname,
                    PersonalNumber = em.PersonalNumber,
                    Active = em.Active,
                    Employed = em.Employed,
                    WorkPositionId = em.WorkPositionId,
                    WorkPosition = em.WorkPosition.Name,
                    BusinessUnitId = em.BusinessUnitId,
                    BusinessUnit = em.BusinessUnit.Name,
                    WorkingScheduleId = em.WorkingScheduleId,
                    WorkingSchedule = em.WorkingSchedule.Name,
                    Card = em.Card.UseCard ? em.Card.FirstPart.ToString() + "," + em.Card.SecondPart.ToString() : "0,0",
                    UsePin = em.Card.UsePin,
                    UseFingerprint = em.Card.UseFingerprint
                })
                .OrderByDescending(em => em.Id)
                .ToList())
                {
                    employees.Employees.Add(employee);
                }

                // Binding the collection itself as DataContext lets FilterChanged_Click reach its
                // default view through CollectionViewSource.GetDefaultView(DataContext).
                DataContext = employees.Employees;

                // Business units
                System.Collections.Generic.List<Models.BusinessUnit> businessUnits = new System.Collections.Generic.List<Models.BusinessUnit>
                {
                    new Models.BusinessUnit
                    {
                        // Id 0 is the value the filter treats as "no restriction", so this first
                        // entry stands for all business units.
                        Id = 0,
                        Name = WorkingHours.Resources.Employees.Employees_AllBusinessUnits
                    }
                };

                businessUnits.AddRange(db.BusinessUnits.ToList());

                BusinessUnit_sl.ItemsSource = businessUnits;

                BusinessUnit_sl.SelectedIndex = 0;

                // Work position
                System.Collections.Generic.List<Models.WorkPosition> workPositions = new System.Collections.Generic.List<Models.WorkPosition>
                {
                    new Models.WorkPosition
                    {
                        // As with business units, Id 0 marks the "all work positions" entry that
                        // disables this part of the filter.
                        Id = 0,
                        Name = WorkingHours.Resources.Employees.Employees_AllWorkPositions
                    }
                };

                workPositions.AddRange(db.WorkPositions.ToList());

                WorkPosition_sl.ItemsSource = workPositions;

                WorkPosition_sl.SelectedIndex = 0;

                // Working schedule
                System.Collections.Generic.List<Models.WorkingSchedule> workingSchedules = new System.Collections.Generic.List<Models.WorkingSchedule>
                {
                    new Models.WorkingSchedule
                    {
                        // Id 0 marks the "all working schedules" entry, which makes the filter
                        // accept every schedule.
                        Id = 0,
                        Name = WorkingHours.Resources.Employees.Employees_AllWorkingSchedules
                    }
                };

                workingSchedules.AddRange(db.WorkingSchedules.ToList());

                WorkingSchedule_sl.ItemsSource = workingSchedules;

                WorkingSchedule_sl.SelectedIndex = 0;

                // The handlers are attached only after all three selectors hold their initial
                // selection, so setting SelectedIndex above does not run the filter while a later
                // selector is still empty.
                BusinessUnit_sl.SelectionChanged += FilterChanged_Click;
                WorkPosition_sl.SelectionChanged += FilterChanged_Click;
                WorkingSchedule_sl.SelectionChanged += FilterChanged_Click;

                log.Info(memberName: nameof(Window_Loaded), userName: UserService.username, values: null, customisedMessage: "Success");
            }
            catch (System.Exception ex)
            {
                log.Error(memberName: nameof(Window_Loaded), userName: UserService.username, values: null, customisedMessage: "", exception: ex);
            }
        }

        /// <summary>
        /// Opens the controllers dialog modally; the two log entries bracket the time the dialog is
        /// open.
        /// </summary>
        private void ControllersButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ControllersEmployeesWindow controllersEmployeesWindow = new ControllersEmployeesWindow();

                log.Info(memberName: nameof(ControllersButton_Click), userName: UserService.username, values: null, customisedMessage: "Success: Before");
                controllersEmployeesWindow.ShowDialog();
                log.Info(memberName: nameof(ControllersButton_Click), userName: UserService.username, values: null, customisedMessage: "Success: After");
            }
            catch (System.Exception ex)
            {
                log.Error(memberName: nameof(ControllersButton_Click), userName: UserService.username, values: null, customisedMessage: "", exception: ex);
            }
        }

        /// <summary>
        /// Opens EmployeeWindow in add mode; a new employee is shown only when the dialog ends with
        /// DialogResult true.
        /// </summary>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                EmployeeWindow employeeWindow = new EmployeeWindow()
                {
                    Title = WorkingHours.Resources.Employees.Employee_Title_Add
                };

                log.Info(memberName: nameof(AddButton_Click), userName: UserService.username, values: null, customisedMessage: "Success: Before");
                employeeWindow.ShowDialog();
                // DialogResult is nullable, so both HasValue and Value are checked; a false or
                // null result falls through to the warning.
                if (employeeWindow.DialogResult.HasValue && employeeWindow.DialogResult.Value)
                {
                    // Inserting at index 0 matches the newest-first order used when the list was
                    // loaded. Because the collection is the grid's source, the new row appears at
                    // once and passes through any active filter.
                    employees.Employees.Insert(index: 0, employeeWindow.employeeFromList);
                    log.Info(memberName: nameof(AddButton_Click), userName: UserService.username, values: null, customisedMessage: "Success: After");
                }
                else
                {
                    log.Warn(memberName: nameof(AddButton_Click), userName: UserService.username, values: employeeWindow.DialogResult.HasValue ?
                        employeeWindow.DialogResult.ToString() : null, customisedMessage: "Dialog result not true");
                }
            }
            catch (System.Exception ex)
            {
                log.Error(memberName: nameof(AddButton_Click), userName: UserService.username, values: null, customisedMessage: "", exception: ex);
            }
        }

        /// <summary>
        /// Edits the selected grid item by handing the same view model instance to EmployeeWindow
        /// through employeeFromList, then highlights the row when the dialog is confirmed.
        /// </summary>
        private void ChangeButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A selection that is not an EmployeesItemViewModel, such as no selection, is
                // logged as an error and no dialog opens.
                if (Employees_dg.SelectedItem is EmployeesItemViewModel selectedEmployee)
                {
                    EmployeeWindow employeeWindow = new EmployeeWindow()
                    {
                        Title = WorkingHours.Resources.Employees.Employee_Title_Change,
                        employeeFromList = selectedEmployee
                    };

                    log.Info(memberName: nameof(ChangeButton_Click), userName: UserService.username, values: $"Item id:{selectedEmployee.Id}", customisedMessage: "Success: Before");
                    employeeWindow.ShowDialog();
                    if (employeeWindow.DialogResult.HasValue && employeeWindow.DialogResult.Value)
                    {
                        // ContainerFromIndex returns null when the row has no generated container,
                        // for example when it is scrolled out of view, and that case goes to the
                        // warning branch.
                        DataGridRow dgr = Employees_dg.ItemContainerGenerator.ContainerFromIndex(Employees_dg.SelectedIndex) as DataGridRow;

                        if (dgr != null && Employees_dg is DataGrid dataGrid)
                        {
                            // Clearing the selection lets the row's own background, and so the
                            // animation, show instead of the selection highlight.
                            dataGrid.UnselectAll();

                            // The target color is read from the row's current brush before it is
                            // replaced, so the row fades back to its original color. The cast
                            // requires that brush to be a SolidColorBrush; any other brush throws
                            // and is caught below.
                            var colorAnimation = new ColorAnimation
                            {
                                To = ((SolidColorBrush)dgr.Background).Color,
                                Duration = new Duration(System.TimeSpan.FromSeconds(1))
                            };

                            // A new red brush is assigned so the animation runs on a brush owned
                            // by this row; over one second it goes from red to the saved color.
                            dgr.Background = new SolidColorBrush(Colors.Red);
                            dgr.Background.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation);

                            dgr.Background.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation);

                            dgr.Background.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation);

                            log.Info(memberName: nameof(ChangeButton_Click), userName: UserService.username, values: selectedEmployee.Id.ToString(), customisedMessage: "Success: After");
                        }
                        else
                        {
                            log.Warn(memberName: nameof(ChangeButton_Click), userName: UserService.username, values: $"Item id:{selectedEmployee.Id}", customisedMessage: "Employees_dg is null");
                        }
                    }
                    else
                    {
                        log.Warn(memberName: nameof(ChangeButton_Click), userName: UserService.username, values: "Dialog result:" + (employeeWindow.DialogResult.HasValue ? employeeWindow.DialogResult.ToString() : null), customisedMessage: "Dialog result not true");
                    }
                }
                else
                {
                    log.Error(memberName: nameof(ChangeButton_Click), userName: UserService.username, values: $"Selected index:{Employees_dg.SelectedIndex}", customisedMessage: "Not valid model", exception: null);
                }
            }
            catch (System.Exception ex)
            {
                log.Error(memberName: nameof(ChangeButton_Click), userName: UserService.username, values: $"Selected index:{Employees_dg.SelectedIndex}", customisedMessage: "", exception: ex);
            }
        }

        /// <summary>
        /// Shows a notice dialog whose title, text and button label come from the Employees
        /// resources, then logs the selected index.
        /// </summary>
        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                InformationWindow.Show(new InformationViewModel
                {
                    Title = WorkingHours.Resources.Employees.Employees_Modal_RemoveEmployeeNotice_Title,
                    Content = WorkingHours.Resources.Employees.Employees_Modal_RemoveEmployeeNotice_Content,
                    Confirm = WorkingHours.Resources.Employees.Employees_Modal_RemoveEmployeeNotice_Btn
                });

                log.Info(memberName: nameof(RemoveButton_Click), userName: UserService.username, values: $"Selected index:{Employees_dg.SelectedIndex}", customisedMessage: "Success");
            }
            catch (System.Exception ex)
            {
                log.Error(memberName: nameof(RemoveButton_Click), userName: UserService.username, values: $"Selected index:{Employees_dg.SelectedIndex}", customisedMessage: "", exception: ex);
            }
        }

        /// <summary>
        /// Opens the card synchronisation dialog modally and logs before and after it closes.
        /// </summary>
        private void SyncCardsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SyncCardsWindow syncCardsWindow = new SyncCardsWindow();

                log.Info(memberName: nameof(SyncCardsButton_Click), userName: UserService.username, values: null, customisedMessage: "Success: Before");
                syncCardsWindow.ShowDialog();
                log.Info(memberName: nameof(SyncCardsButton_Click), userName: UserService.username, values: null, customisedMessage: "Success: After");
            }
            catch (System.Exception ex)
            {
                log.Error(memberName: nameof(SyncCardsButton_Click), userName: UserService.username, values: null, customisedMessage: "", exception: ex);
            }
        }

        /// <summary>
        /// Builds the two datasets the employees report expects and shows them in a modal report
        /// window.
        /// </summary>
        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Full name of the report definition, passed to the report window as its resource
                // name.
                string reportPath = "WorkingHours.Reports.DataGridEmployeesReport.rdlc";
                // The dataset names must match the dataset names in the report definition, or the
                // report cannot bind them. The header dataset holds a single row of localized
                // column titles.
                ReportDataSource dataGridEmployeesReportHeaderReportDataSource = new ReportDataSource
                {
                    Name = "DataGridEmployeesReportHeadersDataset",
                    Value = new System.Collections.Generic.List<DataGridEmployeesReportHeaderViewModel>
                    {
                        new DataGridEmployeesReportHeaderViewModel
                        {
                            TableHeaderFullName = WorkingHours.Resources.Employees.Employees_Header_Fullname,
                            TableHeaderPersonalNumber = WorkingHours.Resources.Employees.Employees_Header_PersonalNumber,
                            TableHeaderBusinessUnit = WorkingHours.Resources.Employees.Employees_Header_BusinessUnit,
                            TableHeaderWorkPosition = WorkingHours.Resources.Employees.Employees_Header_WorkPosition,
                            TableHeaderCard = WorkingHours.Resources.Employees.Employees_Header_CardNumber,
                            TableHeaderUsePin = WorkingHours.Resources.Employees.Employees_Header_Pin,
                            TableHeaderUseFingerprint = WorkingHours.Resources.Employees.Employees_Header_Fingerprint,
                            TableHeaderWorkingSchedule = WorkingHours.Resources.Employees.Employees_Header_WorkingSchedule,
                            TableHeaderActive = WorkingHours.Resources.Employees.Employees_Header_Active,
                            TableHeaderEmployed = WorkingHours.Resources.Employees.Employees_Header_Employeed,
                        }
                    }
                };

                ReportDataSource dataGridEmployeesReportItemReportDataSource = new ReportDataSource
                {
                    Name = "DataGridEmployeesReportItemDataset"
                };

                System.Collections.Generic.List<DataGridEmployeesReportItemViewModel> dataGridEmployeesReportItemReportDataSourceData =
                    new System.Collections.Generic.List<DataGridEmployeesReportItemViewModel>();

                // Rows come from employees.Employees, not from the filtered view, so every loaded
                // employee, including rows hidden by the current filter, goes into the report, in
                // collection order.
                foreach (EmployeesItemViewModel employeesItemViewModel in employees.Employees.ToList())
                {
                    dataGridEmployeesReportItemReportDataSourceData.Add(new DataGridEmployeesReportItemViewModel(employeesItemViewModel));
                }

                dataGridEmployeesReportItemReportDataSource.Value = dataGridEmployeesReportItemReportDataSourceData;

                DataGridReportWindow dataGridReportWindow = new DataGridReportWindow(
                    reportResourceFullName: reportPath,
                    reportHeadersDataSource: dataGridEmployeesReportHeaderReportDataSource,
                    reportItemsDataSource: dataGridEmployeesReportItemReportDataSource);

                log.Info(memberName: nameof(PrintButton_Click), userName: UserService.username, values: null, customisedMessage: "Success: Before");
                dataGridReportWindow.ShowDialog();
                log.Info(memberName: nameof(PrintButton_Click), userName: UserService.username, values: null, customisedMessage: "Success: After");
            }
            catch (System.Exception ex)
            {
                log.Error(memberName: nameof(PrintButton_Click), userName: UserService.username, values: null, customisedMessage: "", exception: ex);
            }
        }

        /// <summary>
        /// Remove and Change are enabled only while an EmployeesItemViewModel is selected. This
        /// also runs when ChangeButton_Click clears the selection, which disables both buttons
        /// again.
        /// </summary>
        private void Employees_dg_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Employees_dg.SelectedItem is EmployeesItemViewModel selectedEmployee)
            {
                Remove_btn.IsEnabled = true;
                Change_btn.IsEnabled = true;

                log.Info(memberName: nameof(Employees_dg_SelectionChanged), userName: UserService.username, values: $"Item id:{selectedEmployee.Id}", customisedMessage: "Selected");
            }
            else
            {
                Remove_btn.IsEnabled = false;
                Change_btn.IsEnabled = false;

                log.Info(memberName: nameof(Employees_dg_SelectionChanged), userName: UserService.username, values: $"Selected index:{Employees_dg.SelectedIndex}", customisedMessage: "Not selected");
            }
        }

        /// <summary>
        /// Replaces the default view's filter predicate. Assigning Filter makes the view
        /// re-evaluate every item at once. The lambda reads the controls each time it runs, so it
        /// uses their current state, not the state when it was assigned.
        /// </summary>
        private void FilterChanged_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The checks are nested, so an item is shown only if it passes all of them in
                // order: employment status, active status, name text, business unit, work position
                // and working schedule.
                CollectionViewSource.GetDefaultView(DataContext).Filter = o =>
                {
                    // Employment status
                    if (((Employed_cb.IsChecked.Value && Unemployed_cb.IsChecked.Value)
                        || (Employed_cb.IsChecked.Value && !Unemployed_cb.IsChecked.Value
                        && (o as EmployeesItemViewModel).Employed)
                        || (!Employed_cb.IsChecked.Value && Unemployed_cb.IsChecked.Value
                        && !(o as EmployeesItemViewModel).Employed)))
                    {
                        // Active and Inactive work like Employed and Unemployed: both checked
                        // accepts every item, exactly one checked accepts only matching items, and
                        // neither checked rejects all.
                        if ((Active_cb.IsChecked.Value && Inactive_cb.IsChecked.Value)
                            || (Active_cb.IsChecked.Value && !Inactive_cb.IsChecked.Value
                            && (o as EmployeesItemViewModel).Active)
                            || (!Active_cb.IsChecked.Value && Inactive_cb.IsChecked.Value
                            && !(o as EmployeesItemViewModel).Active))
                        {
                            // The name match ignores case and finds the text anywhere in FullName;
                            // for example "ann" matches "Joanna Smith". Blank or whitespace-only
                            // text skips this check.
                            if (string.IsNullOrWhiteSpace(Fullname_tb.Text)
                                || (o as EmployeesItemViewModel).FullName.ToLower().Contains(Fullname_tb.Text.ToLower()))
                            {
                                // Each selector's value is parsed as an integer; 0, the value of
                                // the leading "all" entry, accepts every item, and any other value
                                // must equal the item's matching Id.
                                if (int.Parse(BusinessUnit_sl.SelectedValue.ToString()) == 0
                                    || (o as EmployeesItemViewModel).BusinessUnitId == int.Parse(BusinessUnit_sl.SelectedValue.ToString()))
                                {
                                    if (int.Parse(WorkPosition_sl.SelectedValue.ToString()) == 0
                                        || (o as EmployeesItemViewModel).WorkPositionId == int.Parse(WorkPosition_sl.SelectedValue.ToString()))
                                    {
                                        return int.Parse(WorkingSchedule_sl.SelectedValue.ToString()) == 0
                                        || (o as EmployeesItemViewModel).WorkingScheduleId == int.Parse(WorkingSchedule_sl.SelectedValue.ToString());
                                    }
                                }
                            }
                        }
                    }

                    // Reached when any earlier check fails. For example, with Employed checked and
                    // Unemployed unchecked, a row whose Employed is false ends here and is hidden.
                    return false;
                };
            }
            catch (System.Exception ex)
            {
                log.Error(memberName: nameof(FilterChanged_Click), userName: UserService.username, values: null, customisedMessage: "", exception: ex);
            }
        }
    }
}
