/*
 * Edits an existing controller record or creates a new one, and registers the result with the
 * running App. On load the window requires the ControllersRegister claim. It then fills a
 * ControllerViewModel, either from the stored row (turning the stored IP string and port name into
 * numeric parts) or with defaults for a new controller. Confirm rejects a node id already used by
 * another controller, writes the model to the row, rebuilds the IP and port strings, and saves. It
 * then calls App.RemoveController/App.AddController and updates controllerFromList. One db context
 * lives as long as the window and is disposed when it closes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using WorkingHours.ViewModels;
using WorkingHours.DAL;
using WorkingHours.Services;
using WorkingHours.Models;
using WorkingHours.Resources;
using WorkingHours.Communications;

namespace WorkingHours.Views
{
    /// <summary>
    /// Interaction logic for ControllerWindow.xaml
    /// </summary>
    public partial class ControllerWindow : Window
    {
        /// <summary>
        /// Set by the caller before the window loads: null or an Id of 0 means create mode,
        /// anything else means edit mode. After a successful confirm it holds the saved values, and
        /// in create mode it is replaced by a new object.
        /// </summary>
        public ControllerItemViewModel controllerFromList;

        private readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger("ControllerWindow"));
        /// <summary>
        /// Rows read through this context stay tracked, so in edit mode SaveChanges writes the
        /// properties assigned in ConfirmButton_Click without an explicit update call.
        /// </summary>
        private WorkingHoursDBContext db = new WorkingHoursDBContext();

        public ControllerWindow()
        {
            InitializeComponent();
            // Disposing on Closed covers every way out: cancel, confirm, and the early Close calls
            // on unauthorized or missing rows.
            Closed += (sender, e) => db.Dispose();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without the claim the window closes before any view model is set, and the
                // warning is logged after Close has been requested.
                if(!UserService.Claims.Contains(UserClaimType.ControllersRegister))
                {
                    Close();
                    log.Warn("Window_Loaded", UserService.username, null, "Unauthorized");
                    return;
                }

                // Edit mode re-reads the row by Id instead of using the list item's fields, so the
                // form shows what is currently in the database.
                if (controllerFromList != null && controllerFromList.Id != 0)
                {
                    var controller = db.Controllers.FirstOrDefault(c => c.Id == controllerFromList.Id);

                    if (controller == null)
                    {
                        Close();
                        log.Error("Window_Loaded", UserService.username, $"Controller id:{controllerFromList?.Id}", "Controller do not exist in db", null);
                        return;
                    }

                    // In edit mode Events includes every EventType, Extender among them, while
                    // create mode leaves Extender out. SerialPort and the four IP parts are parsed
                    // from strings and become null when the stored text is empty or cannot be
                    // parsed.
                    Controller_fm.DataContext = new ControllerViewModel { 
                        Name = controller.Name,
                        Types = Enum.GetValues(typeof(ControllerType)).Cast<ControllerType>(),
                        Type = controller.Type,
                        NodeId = controller.NodeId,
                        InterfaceType = controller.InterfaceType,
                        SerialPort = GetSerialPortNumer(controller.SerialPort),
                        IpAddress1Part = GetIpAddressPart(controller.IpAddress, 1),
                        IpAddress2Part = GetIpAddressPart(controller.IpAddress, 2),
                        IpAddress3Part = GetIpAddressPart(controller.IpAddress, 3),
                        IpAddress4Part = GetIpAddressPart(controller.IpAddress, 4),
                        IpPort = controller.IpPort,
                        DnsUrl = controller.DnsUrl,
                        DnsPort = controller.DnsPort,
                        ExtenderTypes = Enum.GetValues(typeof(ControllerExtenderType)).Cast<ControllerExtenderType>(),
                        ExtenderType = controller.ExtenderType,
                        Events = Enum.GetValues(typeof(EventType)).Cast<EventType>().ToList(),
                        Button1 = controller.Button1,
                        Button11 = controller.Button11,
                        Button2 = controller.Button2,
                        Button22 = controller.Button22,
                        Button3 = controller.Button3,
                        Button33 = controller.Button33,
                        Button4 = controller.Button4,
                        Button44 = controller.Button44,
                        Active = controller.Active
                    };
                }
                else
                {
                    // A controller that has not been saved has no stored row or node to send a
                    // command to, so the remove-all-events action is hidden.
                    RemoveAllEventsButton.Visibility = Visibility.Collapsed;

                    // New controllers start on the Serial interface, with Button1 set to
                    // RegularEntrance, every other button NotAssigned, and Active true. Type and
                    // NodeId are left empty.
                    Controller_fm.DataContext = new ControllerViewModel { 
                        Types = Enum.GetValues(typeof(ControllerType)).Cast<ControllerType>(),
                        InterfaceType = ControllerInterfaceType.Serial,
                        ExtenderTypes = Enum.GetValues(typeof(ControllerExtenderType)).Cast<ControllerExtenderType>(),
                        Events = Enum.GetValues(typeof(EventType)).Cast<EventType>().Where(ev => ev != EventType.Extender).ToList(),
                        Button1 = EventType.RegularEntrance,
                        Button11 = EventType.NotAssigned,
                        Button2 = EventType.NotAssigned,
                        Button22 = EventType.NotAssigned,
                        Button3 = EventType.NotAssigned,
                        Button33 = EventType.NotAssigned,
                        Button4 = EventType.NotAssigned,
                        Button44 = EventType.NotAssigned,
                        Active = true
                    };
                }

                log.Info("Window_Loaded", UserService.username, $"Controller id:{controllerFromList?.Id}", "Success");
            }
            catch (Exception ex)
            {
                // On failure the error is only logged, and the window stays open, possibly without
                // a DataContext.
                log.Error("Window_Loaded", UserService.username, null, "", ex);
            }
        }

        /// <summary>
        /// Re-reads the row, asks for confirmation, then looks in the App collection that matches
        /// the interface type for the communication object whose Controllers include this id. It
        /// queues RemoveAllEvents on that object using the controller's node id.
        /// </summary>
        private void RemoveAllEventsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (controllerFromList != null && controllerFromList.Id != 0)
                {
                    var controller = db.Controllers.FirstOrDefault(c => c.Id == controllerFromList.Id);

                    if (controller != null)
                    {
                        if (ConfirmationWindow.Show(new ConfirmationViewModel
                        {
                            Title = Registers.Controller_Modal_RemoveAllEvents_Title,
                            Content = Registers.Controller_Modal_RemoveAllEvents_Content_Part1 + controller.Name + Registers.Controller_Modal_RemoveAllEvents_Content_Part2,
                            Confirm = Registers.Controller_Modal_RemoveAllEvents_YesBtn,
                            Cancel = Registers.Controller_Modal_RemoveAllEvents_NoBtn
                        }))
                        {
                            // Interface types not listed here fall through without queuing
                            // anything or showing a message.
                            switch (controller.InterfaceType)
                            {
                                case ControllerInterfaceType.Serial:
                                    var serialCommunication = App.serialCommunications.FirstOrDefault(sc => sc.Controllers.Any(c => c.Id == controller.Id));

                                    // Only the serial path also requires the connection to be
                                    // open; the IP and DNS paths just need a matching
                                    // communication object.
                                    if (serialCommunication != null && serialCommunication.IsOpen())
                                    {
                                        // The four numeric arguments after the node id are zero
                                        // for this command.
                                        serialCommunication.AddCommand(ControllerCommandType.RemoveAllEvents, controller.NodeId, 0, 0, 0, 0, AuthenticationByte.Card);
                                    }
                                    else
                                    {
                                        InformationWindow.Show(new InformationViewModel
                                        {
                                            Title = Registers.Controller_Modal_RemoveAllEventsError_Title,
                                            Content = controller.Name + Registers.Controller_Modal_RemoveAllEventsError_Content,
                                            Confirm = Registers.Controller_Modal_RemoveAllEventsError_Btn
                                        });
                                    }

                                    break;
                                case ControllerInterfaceType.IP:
                                    var ipCommunication = App.ipCommunications.FirstOrDefault(sc => sc.Controllers.Any(c => c.Id == controller.Id));

                                    if (ipCommunication != null)
                                    {
                                        ipCommunication.AddCommand(ControllerCommandType.RemoveAllEvents, controller.NodeId, 0, 0, 0, 0, AuthenticationByte.Card);
                                    }
                                    else
                                    {
                                        InformationWindow.Show(new InformationViewModel
                                        {
                                            Title = Registers.Controller_Modal_RemoveAllEventsError_Title,
                                            Content = controller.Name + Registers.Controller_Modal_RemoveAllEventsError_Content,
                                            Confirm = Registers.Controller_Modal_RemoveAllEventsError_Btn
                                        });
                                    }

                                    break;
                                case ControllerInterfaceType.DNS:
                                    var dnsCommunication = App.dnsCommunications.FirstOrDefault(sc => sc.Controllers.Any(c => c.Id == controller.Id));

                                    if (dnsCommunication != null)
                                    {
                                        dnsCommunication.AddCommand(ControllerCommandType.RemoveAllEvents, controller.NodeId, 0, 0, 0, 0, AuthenticationByte.Card);
                                    }
                                    else
                                    {
                                        InformationWindow.Show(new InformationViewModel
                                        {
                                            Title = Registers.Controller_Modal_RemoveAllEventsError_Title,
                                            Content = controller.Name + Registers.Controller_Modal_RemoveAllEventsError_Content,
                                            Confirm = Registers.Controller_Modal_RemoveAllEventsError_Btn
                                        });
                                    }

                                    break;
                            }

                            log.Info("RemoveAllEventsButton_Click", UserService.username, $"Controller id:{controller.Id};Controller interface:{controller.InterfaceType.ToString()}", "Success");
                        }
                        else
                        {
                            log.Info("RemoveAllEventsButton_Click", UserService.username, $"Controller id:{controller.Id}", "Canceled");
                        }
                    }
                    else
                    {
                        log.Error("RemoveAllEventsButton_Click", UserService.username, $"Controller id:{controllerFromList?.Id}", "Controller do not exist in db", null);
                    }
                }
                else
                {
                    log.Warn("RemoveAllEventsButton_Click", UserService.username, $"Controller id:{controllerFromList?.Id}", "Controller not selected");
                }
            }
            catch (Exception ex)
            {
                log.Error("RemoveAllEventsButton_Click", UserService.username, $"Controller id:{controllerFromList?.Id}", "", ex);
            }
        }

        /// <summary>
        /// Saves the form: edit mode updates the tracked row, create mode adds a new one. Both
        /// paths check NodeId uniqueness first and end by registering the controller with App and
        /// closing with DialogResult true.
        /// </summary>
        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ControllerViewModel model = Controller_fm.DataContext as ControllerViewModel;

                // An invalid or missing model is only logged below, and the window stays open.
                if (model != null && model.IsValid)
                {
                    if (controllerFromList != null && controllerFromList.Id != 0)
                    {
                        // A row that disappeared since the window loaded closes the window without
                        // saving.
                        var controller = db.Controllers.FirstOrDefault(em => em.Id == controllerFromList.Id);

                        if (controller == null)
                        {
                            Close();
                            log.Error("ConfirmButton_Click", UserService.username, $"Controller id:{controllerFromList?.Id}", "Controller do not exist in db", null);
                            return;
                        }

                        // Captured before the InterfaceType assignment below overwrites it, so
                        // RemoveController receives the interface type the controller had before
                        // this edit.
                        var oldInterfaceType = controller.InterfaceType;

                        // The controller's own row is excluded, so keeping the same node id
                        // passes. For example, editing Id 5 with NodeId 12 is rejected only if
                        // some other Id already has NodeId 12.
                        if (db.Controllers.Any(c => c.NodeId == model.NodeId && c.Id != controllerFromList.Id))
                        {
                            InformationWindow.Show(new InformationViewModel
                            {
                                Title = Registers.Controller_Modal_NodeIdExists_Title,
                                Content = Registers.Controller_Modal_NodeIdExists_Content,
                                Confirm = Registers.Controller_Modal_NodeIdExists_Btn
                            });

                            log.Warn("ConfirmButton_Click", UserService.username, $"Controller id:{controllerFromList?.Id}", "Controller node id exists");

                            return;
                        }

                        controller.Name = model.Name;
                        // Value throws if Type or NodeId is null. The exception is caught and
                        // logged at the end of the method, and nothing is saved.
                        controller.Type = model.Type.Value;
                        controller.NodeId = model.NodeId.Value;
                        controller.InterfaceType = model.InterfaceType;

                        // Only the fields of the selected interface are written; the others keep
                        // their stored values. A controller switched from Serial to IP therefore
                        // still has its old SerialPort in the row.
                        switch (model.InterfaceType)
                        {
                            case ControllerInterfaceType.Serial:
                                controller.SerialPort = GetSerialPort(model.SerialPort.Value);
                                break;
                            case ControllerInterfaceType.IP:
                                controller.IpAddress = GetIpAddress(model.IpAddress1Part.Value, model.IpAddress2Part.Value, model.IpAddress3Part.Value, model.IpAddress4Part.Value);
                                controller.IpPort = model.IpPort;
                                break;
                            case ControllerInterfaceType.DNS:
                                controller.DnsUrl = model.DnsUrl;
                                controller.DnsPort = model.DnsPort;
                                break;
                        }

                        // The None choice is stored as null, not as an enum value.
                        controller.ExtenderType = model.ExtenderType == ControllerExtenderType.None ? null : model.ExtenderType;
                        controller.Active = model.Active;
                        controller.Button1 = model.Button1;
                        controller.Button11 = model.Button11;
                        controller.Button2 = model.Button2;
                        controller.Button22 = model.Button22;
                        controller.Button3 = model.Button3;
                        controller.Button33 = model.Button33;
                        controller.Button4 = model.Button4;
                        controller.Button44 = model.Button44;

                        // If SaveChanges throws, the App registration and the list item below are
                        // left untouched.
                        db.SaveChanges();

                        // The controller is removed under its old interface type and added back
                        // after the list item is refreshed, so App picks up the new connection
                        // settings.
                        App.RemoveController(controller, oldInterfaceType);
                        
                        //update controller in list
                        controllerFromList.Id = controller.Id;
                        controllerFromList.Name = controller.Name;
                        controllerFromList.Type = controller.Type;
                        controllerFromList.InterfaceType = controller.InterfaceType;
                        controllerFromList.NodeId = controller.NodeId;
                        controllerFromList.SerialPort = controller.SerialPort;
                        // Both combined strings are built for every interface type. With a null
                        // address and port the text is just ":".
                        controllerFromList.IpAddressAndPort = $"{controller.IpAddress}:{controller.IpPort}";
                        controllerFromList.DnsUrlAndPort = $"{controller.DnsUrl}:{controller.DnsPort}";
                        controllerFromList.Active = controller.Active;

                        App.AddController(controller);

                        DialogResult = true;
                        Close();
                    }
                    else
                    {
                        // In create mode any existing row with the same node id blocks the save.
                        if (db.Controllers.Any(c => c.NodeId == model.NodeId))
                        {
                            InformationWindow.Show(new InformationViewModel
                            {
                                Title = Registers.Controller_Modal_NodeIdExists_Title,
                                Content = Registers.Controller_Modal_NodeIdExists_Content,
                                Confirm = Registers.Controller_Modal_NodeIdExists_Btn
                            });

                            log.Warn("ConfirmButton_Click", UserService.username, $"Controller id:{controllerFromList?.Id}", "Controller node id exists");

                            return;
                        }

                        // As in edit mode, None is stored as null.
                        var extenderType = model.ExtenderType == ControllerExtenderType.None ? null : model.ExtenderType;

                        var controller = new Controller
                        {
                            Name = model.Name,
                            Type = model.Type.Value,
                            NodeId = model.NodeId.Value,
                            InterfaceType = model.InterfaceType,
                            ExtenderType = extenderType,
                            Active = model.Active,
                            Button1 = model.Button1,
                            Button11 = model.Button11,
                            Button2 = model.Button2,
                            Button22 = model.Button22,
                            Button3 = model.Button3,
                            Button33 = model.Button33,
                            Button4 = model.Button4,
                            Button44 = model.Button44
                        };

                        // Only the selected interface's connection fields are filled; the others
                        // stay at their defaults on the new entity.
                        switch (model.InterfaceType)
                        {
                            case ControllerInterfaceType.Serial:
                                controller.SerialPort = GetSerialPort(model.SerialPort.Value);
                                break;
                            case ControllerInterfaceType.IP:
                                controller.IpAddress = GetIpAddress(model.IpAddress1Part.Value, model.IpAddress2Part.Value, model.IpAddress3Part.Value, model.IpAddress4Part.Value);
                                controller.IpPort = model.IpPort;
                                break;
                            case ControllerInterfaceType.DNS:
                                controller.DnsUrl = model.DnsUrl;
                                controller.DnsPort = model.DnsPort;
                                break;
                        }

                        db.Controllers.Add(controller);
                        // SaveChanges assigns the new Id, which the list item below needs, so the
                        // item is built only after saving.
                        db.SaveChanges();

                        // A new object replaces the field instead of updating one the caller
                        // passed in, so the caller has to read controllerFromList after the dialog
                        // returns.
                        controllerFromList = new ControllerItemViewModel
                        {
                            Id = controller.Id,
                            Name = controller.Name,
                            Type = controller.Type,
                            InterfaceType = controller.InterfaceType,
                            NodeId = controller.NodeId,
                            SerialPort = controller.SerialPort,
                            IpAddressAndPort = $"{controller.IpAddress}:{controller.IpPort}",
                            DnsUrlAndPort = $"{controller.DnsUrl}:{controller.DnsPort}",
                            Active = controller.Active
                        };

                        App.AddController(controller);

                        DialogResult = true;
                        Close();
                    }

                    // Reached after Close in both branches. The node-id and missing-row exits
                    // return before it.
                    log.Info("ConfirmButton_Click", UserService.username, $"Controller id:{controllerFromList?.Id}", "Success");
                }
                else
                {
                    log.Error("ConfirmButton_Click", UserService.username, $"Controller id:{controllerFromList?.Id}", "Not valid model", null);
                }
            }
            catch (Exception ex)
            {
                log.Error("ConfirmButton_Click", UserService.username, $"Controller id:{controllerFromList?.Id}", "", ex);
            }
        }

        /// <summary>
        /// Closes without saving; DialogResult is not set.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();

            log.Info("CancelButton_Click", UserService.username, null, "Success");
        }

        private int? GetIpAddressPart(string IpAddress, int part)
        {
            try
            {
                if (!string.IsNullOrEmpty(IpAddress))
                {
                    return int.Parse(IpAddress.Split('.')[part - 1]);
                }
            }
            catch (Exception e)
            {
                log.Error("GetIpAddressPart", UserService.username, $"IpAddress:{IpAddress};Part:{part}", "", e);
            }

            return null;
        }

        private string GetIpAddress(int part1, int part2, int part3, int part4)
        {
            return part1.ToString() + "." + part2.ToString() + "." + part3.ToString() + "." + part4.ToString();
        }

        /// <summary>
        /// Drops the first three characters without checking what they are, so "COM12" gives 12.
        /// Text of three characters or fewer throws, which is logged and gives null.
        /// </summary>
        private int? GetSerialPortNumer(string port)
        {
            try
            {
                if (!string.IsNullOrEmpty(port))
                {
                    return int.Parse(port.Substring(3));
                }
            }
            catch (Exception e)
            {
                log.Error("GetSerialPortNumer", UserService.username, "Port:" + port, "", e);
            }

            return null;
        }

        /// <summary>
        /// Inverse of GetSerialPortNumer: 12 becomes "COM12".
        /// </summary>
        private string GetSerialPort(int port)
        {
            return "COM" + port.ToString();
        }

        /// <summary>
        /// Builds the text the box would hold after the keystroke replaces the current selection,
        /// and blocks the keystroke if that text fails the range named by the Tag. Example: "25"
        /// with the caret at the end plus "6" gives "256", which a NodeId box rejects. Every box
        /// wired to this handler needs a Tag.
        /// </summary>
        private void Number_tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox tb = sender as TextBox;

            e.Handled = !IsNumber(tb.Text.Remove(tb.SelectionStart, tb.SelectionLength).Insert(tb.SelectionStart, e.Text), tb.Tag.ToString());
        }

        /// <summary>
        /// Checks a paste the same way as a keystroke, against the text after the paste, and
        /// cancels pastes with no string data.
        /// </summary>
        private void Number_tb_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            TextBox tb = sender as TextBox;

            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                String text = (String)e.DataObject.GetData(typeof(String));

                if (!IsNumber(tb.Text.Remove(tb.SelectionStart, tb.SelectionLength).Insert(tb.SelectionStart, text), tb.Tag.ToString()))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// A ranged tag needs digits only and a value that int.TryParse accepts within its range.
        /// So "-1", " 5" and the empty string fail, while leading zeros such as "007" pass. Ranges:
        /// NodeId and IP parts 0–255, SerialPort 0–99, both ports 0–65535.
        /// </summary>
        private static bool IsNumber(string text, string tag)
        {
            Regex regex = new Regex("[^0-9]+");
            bool isNumber = int.TryParse(text, out int number);

            switch (tag)
            {
                case "NodeId":
                    return !regex.IsMatch(text) && isNumber && number >= 0 && number < 256;
                case "SerialPort":
                    return !regex.IsMatch(text) && isNumber && number >= 0 && number < 100;
                case "IpAddressPart":
                    return !regex.IsMatch(text) && isNumber && number >= 0 && number < 256;
                case "IpPort":
                    return !regex.IsMatch(text) && isNumber && number >= 0 && number < 65536;
                case "DnsPort":
                    return !regex.IsMatch(text) && isNumber && number >= 0 && number < 65536;
                // Unknown tags accept any run of digits, or empty text, with no range or overflow
                // check.
                default:
                    return !regex.IsMatch(text);
            }
        }
    }
}
