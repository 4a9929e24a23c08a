/*
 * Lets a user holding the Events claim filter stored events, view them with a validity notice,
 * print them as a report, add or change events, and mark them removed. Window_Loaded fills the
 * filter controls, each with an "all" entry at id 0, and starts a load for today. ShowButton_Click
 * starts later loads with the current filters. DbWorker_DoWork builds and runs the query on a
 * background thread, checks each event and fills the shared events collection.
 * DbWorker_RunWorkerCompleted then binds that collection on the UI thread. The remove handler
 * writes through the same db context and edits the shown list in place.
 */
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using WorkingHours.DAL;
using WorkingHours.Models;
using WorkingHours.Resources;
using WorkingHours.Services;
using WorkingHours.ValueConverters;
using WorkingHours.ViewModels;

namespace WorkingHours.Views
{
	/// <summary>
	/// Interaction logic for EventsWindow.xaml
	/// </summary>
	public partial class EventsWindow : Window
	{
		/// <summary>
		/// Every handler logs its method name, the current user, an optional detail string and an
		/// outcome text through this logger.
		/// </summary>
		private readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger("EventsWindow"));
		/// <summary>
		/// One context serves both the background load and RemoveButton_Click; the soft delete is
		/// saved through it with SaveChanges.
		/// </summary>
		private WorkingHoursDBContext db = new WorkingHoursDBContext();
		/// <summary>
		/// Started from Window_Loaded and ShowButton_Click. RunWorkerAsync throws while a run is
		/// still busy, so the Show button stays disabled until the run completes.
		/// </summary>
		private BackgroundWorker dbWorker;
		/// <summary>
		/// DbWorker_DoWork replaces its Events collection on each load. The print, add, change and
		/// remove handlers all read or edit that same collection.
		/// </summary>
		private EventsCorrectionViewModel events = new EventsCorrectionViewModel();
		/// <summary>
		/// Set from the Removed checkbox when a load completes. RemoveButton_Click uses it to
		/// decide whether a removed row stays in the list marked as removed or leaves the list.
		/// </summary>
		private bool RemovedShown;
		/// <summary>
		/// Holds the filter set from the last Show click and is used only in log text. It stays
		/// null until the first click, because Window_Loaded passes its own model.
		/// </summary>
		private EventsViewModel filters;
		public EventsWindow()
		{
			try
			{
				InitializeComponent();

				// The handlers are attached once here. If construction fails, the error is logged
				// and the window still exists without a worker.
				dbWorker = new BackgroundWorker();
				dbWorker.DoWork += new DoWorkEventHandler(DbWorker_DoWork);
				dbWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DbWorker_RunWorkerCompleted);
				log.Info(nameof(EventsWindow), UserService.username, null, "Success");
			}
			catch (Exception ex)
			{
				log.Error(nameof(EventsWindow), UserService.username, null, "", ex);
			}
		}
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// The claim check runs before any database query, so a user without the claim gets
				// a closed window and no data.
				if (!UserService.Claims.Contains(UserClaimType.Events))
				{
					Close();
					log.Warn(nameof(Window_Loaded), UserService.username, null, "Unauthorized");
					return;
				}

				// NotAssigned and Extender never appear as choices. Each remaining enum value
				// becomes an item with its numeric value as Id.
				List<EnumForCombobox> eventTypes = Enum.GetValues(typeof(EventType)).Cast<EventType>()
					.Where(ev => ev != EventType.NotAssigned && ev != EventType.Extender)
					.Select(ev => new EnumForCombobox()
					{
						Id = (byte)ev,
						Name = ev.ConvertFromCode()
					}).ToList();

				// Id 0 means "no filter". DbWorker_DoWork skips a condition whenever its id is 0,
				// so the default selection adds no type condition.
				eventTypes.Insert(0, new EnumForCombobox() { Id = 0, Name = Events.Events_AllEventTypes });

				EventType_sl.ItemsSource = eventTypes;
				EventType_sl.SelectedIndex = 0;

				// The projection builds display text such as "Name Surname, 123". The placeholder
				// inserted at 78 has the same property names and types in the same order, so both
				// share one anonymous type and fit in one list.
				var empls = db.Employees.Where(em => true).Select(em => new
				{
					Id = em.Id,
					FullNameAndPersonalNumber = em.Name + " " + em.Surname + ", " + em.PersonalNumber
				}).ToList();

				empls.Insert(0, new { Id = 0, FullNameAndPersonalNumber = Events.Events_AllEmployees });

				Employee_sl.ItemsSource = empls;
				Employee_sl.SelectedIndex = 0;

				// The placeholder entry with Id 0 is put first, so SelectedIndex 0 selects "all
				// business units".
				var busnames = new List<BusinessUnit>() { new BusinessUnit() { Id = 0, Name = Events.Events_AllBusinessUnits } };
				busnames.AddRange(db.BusinessUnits.ToList());

				BusinessUnit_sl.ItemsSource = busnames;
				BusinessUnit_sl.SelectedIndex = 0;

				var posnames = new List<WorkPosition>() { new WorkPosition() { Id = 0, Name = Events.Events_AllWorkPositions } };
				posnames.AddRange(db.WorkPositions.ToList());

				WorkPosition_sl.ItemsSource = posnames;
				WorkPosition_sl.SelectedIndex = 0;

				// The default range runs from midnight today to 23:59 today. DbWorker_DoWork
				// compares with strict < and >, so an event stamped 23:59:30 falls outside this
				// default range.
				DateTime today = DateTime.Today;
				DateTime tomorrow = DateTime.Today.AddDays(1);

				DateTimeFrom_dp.Value = today;
				DateTimeTo_dp.Value = tomorrow.AddMinutes(-1);

				// The busy indicator stays on until DbWorker_RunWorkerCompleted clears it.
				Events_bi.IsBusy = true;

				// Each (int) cast needs a boxed int in SelectedValue; a null value throws and the
				// exception is logged by the catch below.
				dbWorker.RunWorkerAsync(new EventsViewModel()
				{
					From = DateTimeFrom_dp.Value,
					To = DateTimeTo_dp.Value,
					Employee = (int)Employee_sl.SelectedValue,
					EmployeeName = EmployeeName_tb.Text,
					Type = (int)EventType_sl.SelectedValue,
					NoEntranceNoExit = NoEntranceNoExit_cb.IsChecked.Value,
					BusinessUnit = (int)BusinessUnit_sl.SelectedValue,
					WorkPosition = (int)WorkPosition_sl.SelectedValue,
					NotRemoved = NotRemoved_cb.IsChecked.Value,
					Removed = Removed_cb.IsChecked.Value,
					NotChanged = NotChanged_cb.IsChecked.Value,
					Changed = Changed_cb.IsChecked.Value,
					NotAdded = NotAdded_cb.IsChecked.Value,
					Added = Added_cb.IsChecked.Value,
					Unemployed = Unemployed_cb.IsChecked.Value
				});
				log.Info(nameof(Window_Loaded), UserService.username,
					$"From:{today};To:{tomorrow.AddMinutes(-1)}", "Success");
			}
			catch (Exception ex)
			{
				log.Error(nameof(Window_Loaded), UserService.username, null, "", ex);
			}
		}

		private void ShowButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The Show button is disabled here and enabled again only in
				// DbWorker_RunWorkerCompleted, which prevents a second RunWorkerAsync while a load
				// is busy.
				Events_bi.IsBusy = true;
				Show_btn.IsEnabled = false;

				filters = new EventsViewModel()
				{
					From = DateTimeFrom_dp.Value,
					To = DateTimeTo_dp.Value,
					Employee = (int)Employee_sl.SelectedValue,
					EmployeeName = EmployeeName_tb.Text,
					Type = (int)EventType_sl.SelectedValue,
					NoEntranceNoExit = NoEntranceNoExit_cb.IsChecked.Value,
					BusinessUnit = (int)BusinessUnit_sl.SelectedValue,
					WorkPosition = (int)WorkPosition_sl.SelectedValue,
					NotRemoved = NotRemoved_cb.IsChecked.Value,
					Removed = Removed_cb.IsChecked.Value,
					NotChanged = NotChanged_cb.IsChecked.Value,
					Changed = Changed_cb.IsChecked.Value,
					NotAdded = NotAdded_cb.IsChecked.Value,
					Added = Added_cb.IsChecked.Value,
					Unemployed = Unemployed_cb.IsChecked.Value
				};
				dbWorker.RunWorkerAsync(filters);
				log.Info(nameof(ShowButton_Click), UserService.username, "Filters:" + filters?.ToString(), "Success");
			}
			catch (Exception ex)
			{
				log.Error(nameof(ShowButton_Click), UserService.username, "Filters:" + filters?.ToString(), "", ex);
			}
		}

		private void PrintButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The report definition is named as an embedded resource path. The two data source
				// names below must match the dataset names inside that report.
				string ReportDir = "WorkingHours.Reports.DataGridEventsReport.rdlc";

				ReportDataSource HeaderReportDataSource = new ReportDataSource();
				HeaderReportDataSource.Name = "DataGridEventsReportDataset";

				// A single header row carries the localized column titles, so the report's column
				// titles come from resources.
				HeaderReportDataSource.Value = new List<DataGridEventsReportHeaderViewModel>() {
				new DataGridEventsReportHeaderViewModel()
				{
					TableHeaderCreated = Reports.DataGridEvents_TebleHeader_Created,
					TableHeaderEmployee = Reports.DataGridEvents_TebleHeader_Employee,
					TableHeaderPersonalNumber = Reports.DataGridEvents_TebleHeader_PersonalNumber,
					TableHeaderAuthentication = Reports.DataGridEvents_TebleHeader_Authentication,
					TableHeaderCard = Reports.DataGridEvents_TebleHeader_Card,
					TableHeaderController = Reports.DataGridEvents_TebleHeader_Controller,
					TableHeaderType = Reports.DataGridEvents_TebleHeader_Type,
					TableHeaderNotice = Reports.DataGridEvents_TebleHeader_Notice,
					TableHeaderChanged = Reports.DataGridEvents_TebleHeader_Changed,
					TableHeaderAdded = Reports.DataGridEvents_TebleHeader_Added,
					TableHeaderRemoved = Reports.DataGridEvents_TebleHeader_Removed
				} };

				ReportDataSource DataGridEventsReportItemDataSource = new ReportDataSource();
				DataGridEventsReportItemDataSource.Name = "DataGridEventsReportItemDataset";
				List<DataGridEventsReportItemViewModel> rie = new List<DataGridEventsReportItemViewModel>();
				// ToList takes a snapshot of the current list, so the report shows the rows as
				// they were when Print was clicked, including any added or removed since the last
				// load.
				foreach (EventViewModel ri in events.Events.ToList())
				{
					rie.Add(new DataGridEventsReportItemViewModel(ri));
				}

				DataGridEventsReportItemDataSource.Value = rie;

				DataGridReportWindow dataGridReportWindow = new DataGridReportWindow(ReportDir, HeaderReportDataSource, DataGridEventsReportItemDataSource);
				log.Info(nameof(PrintButton_Click), UserService.username, null, "Success: Before");
				dataGridReportWindow.ShowDialog();
				log.Info(nameof(PrintButton_Click), UserService.username, null, "Success: After");
			}
			catch (Exception ex)
			{
				log.Error(nameof(PrintButton_Click), UserService.username, null, "", ex);
			}
		}
		private void AddButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				NewEventWindow newEventWindow = new NewEventWindow();
				log.Info(nameof(AddButton_Click), UserService.username, null, "Success: Before");
				newEventWindow.ShowDialog();

				if (newEventWindow.DialogResult == true)
				{
					// The new event goes to index 0, so it appears first without reloading.
					events.Events.Insert(0, newEventWindow.newEventViewModel);
					log.Info(nameof(AddButton_Click), UserService.username, null, "Success: After");
				}
				else
				{
					log.Warn(nameof(AddButton_Click), UserService.username, "Dialog result:" + newEventWindow.DialogResult, "Dialog result not true");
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
				EventViewModel SelectedEvent = Events_dg.SelectedItem as EventViewModel;
				if (SelectedEvent != null)
				{
					EventWindow changeEventWindow = new EventWindow();
					changeEventWindow.selectedEvent = SelectedEvent;

					log.Info(nameof(ChangeButton_Click), UserService.username, $"Item id:{SelectedEvent.Id}", "Success: Before");
					changeEventWindow.ShowDialog();

					if (changeEventWindow.DialogResult == true)
					{
						// ContainerFromIndex returns null when no row element exists for that
						// index. In that case the row is not animated and only a warning is
						// logged.
						DataGridRow changedRow = Events_dg.ItemContainerGenerator.ContainerFromIndex(Events_dg.SelectedIndex) as DataGridRow;
						if (changedRow != null)
						{
							// Clearing the selection raises Events_dg_SelectionChanged, which
							// disables the Change and Remove buttons.
							Events_dg.UnselectAll();

							// The row turns red and then fades over one second to the colour for
							// the event's validity: WhiteSmoke, Orange or Red.
							ColorAnimation animation = new ColorAnimation();
							switch (SelectedEvent.EventValidity)
							{
								case EventValidityType.Good:
									animation.To = new SolidColorBrush(Colors.WhiteSmoke).Color;
									break;
								case EventValidityType.Warning:
									animation.To = new SolidColorBrush(Colors.Orange).Color;
									break;
								case EventValidityType.Error:
									animation.To = new SolidColorBrush(Colors.Red).Color;
									break;
							}

							animation.Duration = new Duration(TimeSpan.FromSeconds(1));

							changedRow.Background = new SolidColorBrush(Colors.Red);
							changedRow.Background.BeginAnimation(SolidColorBrush.ColorProperty, animation);
							changedRow.Background.BeginAnimation(SolidColorBrush.ColorProperty, animation);
							changedRow.Background.BeginAnimation(SolidColorBrush.ColorProperty, animation);

							log.Info(nameof(ChangeButton_Click), UserService.username, $"Item id:{SelectedEvent.Id}", "Success: After");
						}
						else
						{
							log.Warn(nameof(ChangeButton_Click), UserService.username, $"Item id:{SelectedEvent.Id}", "Events_dg is null");
						}
					}
					else
					{
						log.Warn(nameof(ChangeButton_Click), UserService.username, "Dialog result:" + changeEventWindow.DialogResult, "Dialog result not true");
					}
				}
				else
				{
					log.Error(nameof(ChangeButton_Click), UserService.username, $"Selected index:{Events_dg.SelectedIndex}", "Not valid model");
				}
			}
			catch (Exception ex)
			{
				log.Error(nameof(ChangeButton_Click), UserService.username, $"Selected index:{Events_dg.SelectedIndex}", "", ex);
			}
		}

		/// <summary>
		/// Change needs any selected event. Remove also needs an event that is not already removed,
		/// so a removed row cannot be removed twice from this window.
		/// </summary>
		private void Events_dg_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var SelectedEvent = Events_dg.SelectedItem as EventViewModel;
			if (SelectedEvent != null)
			{
				Change_btn.IsEnabled = true;
				if (!SelectedEvent.Removed)
				{
					Remove_btn.IsEnabled = true;
					log.Info(nameof(Events_dg_SelectionChanged), UserService.username, $"Item id:{SelectedEvent.Id}", "Not removed selected");
				}
				else
				{
					Remove_btn.IsEnabled = false;
					log.Info(nameof(Events_dg_SelectionChanged), UserService.username, $"Item id:{SelectedEvent.Id}", "Removed selected");
				}
			}
			else
			{
				Change_btn.IsEnabled = false;
				Remove_btn.IsEnabled = false;
				log.Info(nameof(Events_dg_SelectionChanged), UserService.username, $"Selected index:{Events_dg.SelectedIndex}", "Not selected");
			}
		}

		private void ClearDateTimeFrom_Click(object sender, RoutedEventArgs e)
		{
			// A null bound makes DbWorker_DoWork skip the From condition, so the range has no
			// lower end.
			DateTimeFrom_dp.Value = null;
			log.Info(nameof(ClearDateTimeFrom_Click), UserService.username, null, "Success");
		}

		private void ClearDateTimeTo_Click(object sender, RoutedEventArgs e)
		{
			// A null bound makes DbWorker_DoWork skip the To condition, so the range has no upper
			// end.
			DateTimeTo_dp.Value = null;
			log.Info(nameof(ClearDateTimeTo_Click), UserService.username, null, "Success");
		}

		private void DbWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				EventsViewModel model = (EventsViewModel)e.Argument;
				// The base filter keeps only employees whose Employed value is the opposite of the
				// Unemployed checkbox. Checked shows only events of unemployed staff, unchecked
				// only employed staff, and never both together.
				var events = db.Events.Where(ev => ev.Employee.Employed == !model.Unemployed);

				// Each checkbox pair filters only when exactly one box is checked. For example,
				// NotRemoved=true with Removed=false keeps !ev.Removed, while both checked or both
				// unchecked keep every event.
				if (model.NotRemoved ^ model.Removed)//XOR
				{
					if (model.NotRemoved)
					{
						events = events.Where(ev => !ev.Removed);
					}
					else
					{
						events = events.Where(ev => ev.Removed);
					}
				}
				if (model.NotChanged ^ model.Changed)//XOR
				{
					if (model.NotChanged)
					{
						events = events.Where(ev => !ev.Changed);
					}
					else
					{
						events = events.Where(ev => ev.Changed);
					}
				}

				if (model.NotAdded ^ model.Added)//XOR
				{
					if (model.NotAdded)
					{
						events = events.Where(ev => !ev.Added);
					}
					else
					{
						events = events.Where(ev => ev.Added);
					}
				}
				// The bounds are exclusive: an event created exactly at From or at To is left out.
				if (model.From.HasValue)
				{
					events = events.Where(ev => ev.Created > model.From.Value);
				}

				if (model.To.HasValue)
				{
					events = events.Where(ev => ev.Created < model.To.Value);
				}

				if (model.Employee != 0)
				{
					events = events.Where(ev => ev.EmployeeId == model.Employee);
				}

				if (!string.IsNullOrEmpty(model.EmployeeName))
				{
					// The text is matched anywhere in "Name Surname", so "n Sm" matches "Ann
					// Smith".
					events = events.Where(ev => (ev.Employee.Name + " " + ev.Employee.Surname).Contains(model.EmployeeName));
				}

				if (model.Type != 0)
				{
					events = events.Where(ev => ev.Type == (EventType)model.Type);
				}

				if (model.WorkPosition != 0)
				{
					events = events.Where(ev => ev.Employee.WorkPositionId == model.WorkPosition);
				}

				if (model.BusinessUnit != 0)
				{
					events = events.Where(ev => ev.Employee.BusinessUnitId == model.BusinessUnit);
				}

				// A fresh collection is assigned instead of clearing the old one. The query built
				// above is deferred and runs only at ToList, after the newest-first ordering.
				this.events.Events = new System.Collections.ObjectModel.ObservableCollection<EventViewModel>();
				foreach (var ev in events.Select(ev => new EventViewModel()
				{
					Id = ev.Id,
					Created = ev.Created,
					Employee = ev.Employee.Name + " " + ev.Employee.Surname,
					PersonalNumber = ev.Employee.PersonalNumber,
					Card1Part = ev.Card1Part,
					Card2Part = ev.Card2Part,
					Controller = ev.Controller,
					Type = ev.Type,
					Authentication = ev.Authentication,
					Changed = ev.Changed,
					Added = ev.Added,
					Removed = ev.Removed
				}).OrderByDescending(ev => ev.Created).ToList())
				{
					// EventService.CheckEvent is called once per loaded event, by id, to get that
					// event's validity and notice.
					var checkEvent = EventService.CheckEvent(ev.Id);

					// With NoEntranceNoExit checked, only events whose check returns Error are
					// kept; otherwise every loaded event is kept. Notice and validity are copied
					// only onto kept events.
					if (!model.NoEntranceNoExit || checkEvent.EventValidity == EventValidityType.Error)
					{
						ev.Notice = checkEvent.Notice;
						ev.EventValidity = checkEvent.EventValidity;
						this.events.Events.Add(ev);
					}

				}

				log.Info(nameof(DbWorker_DoWork), UserService.username, "Filters:" + filters?.ToString(), "Success");
			}
			catch (Exception ex)
			{
				// The catch also covers failures in the middle of the loop, so the collection may
				// hold only the events added before the failure. RunWorkerCompleted still binds
				// it, because no error reaches e.Error.
				log.Error(nameof(DbWorker_DoWork), UserService.username, "Filters:" + filters?.ToString(), "", ex);
			}

		}

		private void DbWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			try
			{
				// The bind is queued to the UI dispatcher. The Removed checkbox is read at that
				// moment, not when the query was built.
				this.Dispatcher.BeginInvoke(new Action(() =>
					{
						DataContext = this.events.Events;
						Events_bi.IsBusy = false;
						RemovedShown = Removed_cb.IsChecked.Value;
						Show_btn.IsEnabled = true;
					}));
				log.Info(nameof(DbWorker_RunWorkerCompleted), UserService.username, "Filters:" + filters?.ToString(), "Success");
			}
			catch (Exception ex)
			{
				log.Error(nameof(DbWorker_RunWorkerCompleted), UserService.username, "Filters:" + filters?.ToString(), "", ex);
			}
		}

		private void RemoveButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (Events_dg.SelectedItem is EventViewModel item)
				{
					// The event is looked up again by id in the shared context, because the list
					// holds projected view models and not tracked entities.
					var eventToRemove = db.Events.FirstOrDefault(ev => ev.Id == item.Id);
					if (eventToRemove != null)
					{
						if (ConfirmationWindow.Show(new ConfirmationViewModel()
						{
							Title = Events.Events_RemoveConfirmWindows_Title,
							Content = Events.Events_RemoveConfirmWindows_Content,
							Confirm = Events.Events_RemoveConfirmWindows_Confirm,
							Cancel = Events.Events_RemoveConfirmWindows_Cancel
						}))
						{
							// This is a soft delete: the row stays in the database with Removed
							// set and the remover's user name recorded. A cancelled confirmation
							// changes nothing.
							eventToRemove.Removed = true;
							eventToRemove.RemovedBy = UserService.GetUserName();
							db.SaveChanges();
							// When removed events are part of the shown results, the row stays and
							// is marked removed. Otherwise it is dropped from the list so the view
							// still matches the filter.
							if (RemovedShown)
							{
								item.Removed = true;
							}
							else
							{
								events.Events.Remove(item);
							}
							log.Info(nameof(RemoveButton_Click), UserService.username, $"EventId:{item.Id};RemovedShown:{RemovedShown}", "Success");
						}
						else
						{
							log.Info(nameof(RemoveButton_Click), UserService.username, $"Item id:{item.Id}", "Canceled");
						}
					}
					else
					{
						log.Error(nameof(RemoveButton_Click), UserService.username, $"Item id:{item.Id}", "Event do not exist in db");
					}
				}
				else
				{
					log.Error(nameof(RemoveButton_Click), UserService.username, $"Selected index:{Events_dg.SelectedIndex}", "Not valid model");
				}
			}
			catch (Exception ex)
			{
				log.Error(nameof(RemoveButton_Click), UserService.username, $"Selected index:{Events_dg.SelectedIndex}", "", ex);
			}
		}
	}
}
