namespace WorkingHours.Resources
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public partial class Employees
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Employees()
        {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("WorkingHours.Resources.Employees", typeof(Employees).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to All.
        /// </summary>
        public static string ControllersEmployees_All_btn
        {
            get
            {
                return ResourceManager.GetString("ControllersEmployees_All_btn", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        public static string ControllersEmployees_Close_btn
        {
            get
            {
                return ResourceManager.GetString("ControllersEmployees_Close_btn", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Controllers:.
        /// </summary>
        public static string ControllersEmployees_Controllers
        {
            get
            {
                return ResourceManager.GetString("ControllersEmployees_Controllers", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Employees:.
        /// </summary>
        public static string ControllersEmployees_Employees
        {
            get
            {
                return ResourceManager.GetString("ControllersEmployees_Employees", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Card number.
        /// </summary>
        public static string ControllersEmployees_Employees_CardNumber
        {
            get
            {
                return ResourceManager.GetString("ControllersEmployees_Employees_CardNumber", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Fingerprint.
        /// </summary>
        public static string ControllersEmployees_Employees_Fingerprint
        {
            get
            {
                return ResourceManager.GetString("ControllersEmployees_Employees_Fingerprint", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string ControllersEmployees_Employees_Name
        {
            get
            {
                return ResourceManager.GetString("ControllersEmployees_Employees_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Personal number.
        /// </summary>
        public static string ControllersEmployees_Employees_PersonalNumber
        {
            get
            {
                return ResourceManager.GetString("ControllersEmployees_Employees_PersonalNumber", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Pin.
        /// </summary>
        public static string ControllersEmployees_Employees_Pin
        {
            get
            {
                return ResourceManager.GetString("ControllersEmployees_Employees_Pin", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Select employees:.
        /// </summary>
        public static string ControllersEmployees_Employees_Selected
        {
            get
            {
                return ResourceManager.GetString("ControllersEmployees_Employees_Selected", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to None.
        /// </summary>
        public static string ControllersEmployees_None_btn
        {
            get
            {
                return ResourceManager.GetString("ControllersEmployees_None_btn", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Save.
        /// </summary>
        public static string ControllersEmployees_Save_btn
        {
            get
            {
                return ResourceManager.GetString("ControllersEmployees_Save_btn", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Controllers &amp; Employees.
        /// </summary>
        public static string ControllersEmployees_Title
        {
            get
            {
                return ResourceManager.GetString("ControllersEmployees_Title", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Active.
        /// </summary>
        public static string Employee_Active
        {
            get
            {
                return ResourceManager.GetString("Employee_Active", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Select authentication type:.
        /// </summary>
        public static string Employee_Authentication
        {
            get
            {
                return ResourceManager.GetString("Employee_Authentication", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please select authentication type.
        /// </summary>
        public static string Employee_Authentication_Error
        {
            get
            {
                return ResourceManager.GetString("Employee_Authentication_Error", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Select business unit:.
        /// </summary>
        public static string Employee_BusinessUnit
        {
            get
            {
                return ResourceManager.GetString("Employee_BusinessUnit", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please select business unit.
        /// </summary>
        public static string Employee_BusinessUnit_Error
        {
            get
            {
                return ResourceManager.GetString("Employee_BusinessUnit_Error", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        public static string Employee_Cancel_btn
        {
            get
            {
                return ResourceManager.GetString("Employee_Cancel_btn", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to UHF card (ID card) number:.
        /// </summary>
        public static string Employee_CardNumber
        {
            get
            {
                return ResourceManager.GetString("Employee_CardNumber", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please set card number.
        /// </summary>
        public static string Employee_CardNumber_Error
        {
            get
            {
                return ResourceManager.GetString("Employee_CardNumber_Error", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to UHF card + PIN.
        /// </summary>
        public static string Employee_CardWithPin
        {
            get
            {
                return ResourceManager.GetString("Employee_CardWithPin", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Save.
        /// </summary>
        public static string Employee_Confirm_btn
        {
            get
            {
                return ResourceManager.GetString("Employee_Confirm_btn", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Controller position:.
        /// </summary>
        public static string Employee_ControllerPosition
        {
            get
            {
                return ResourceManager.GetString("Employee_ControllerPosition", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Controllers:.
        /// </summary>
        public static string Employee_Controllers
        {
            get
            {
                return ResourceManager.GetString("Employee_Controllers", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Employed.
        /// </summary>
        public static string Employee_Employed
        {
            get
            {
                return ResourceManager.GetString("Employee_Employed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Fingerprint.
        /// </summary>
        public static string Employee_Fingerprint
        {
            get
            {
                return ResourceManager.GetString("Employee_Fingerprint", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to OK.
        /// </summary>
        public static string Employee_Modal_CardNumberExists_Btn
        {
            get
            {
                return ResourceManager.GetString("Employee_Modal_CardNumberExists_Btn", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Card number is already used by employee:
        ///
        ///{0} - {1}
        ///
        ///Switch to employee tab to view existing employee and change or remove card number.
        /// </summary>
        public static string Employee_Modal_CardNumberExists_Content
        {
            get
            {
                return ResourceManager.GetString("Employee_Modal_CardNumberExists_Content", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Card number exists.
        /// </summary>
        public static string Employee_Modal_CardNumberExists_Title
        {
            get
            {
                return ResourceManager.GetString("Employee_Modal_CardNumberExists_Title", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to OK.
        /// </summary>
        public static string Employee_Modal_ControllerPositionExists_Btn
        {
            get
            {
                return ResourceManager.GetString("Employee_Modal_ControllerPositionExists_Btn", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Selected controller already exists in other controller configuration group.
        ///
        ///Please select different controller or leave it empty.
        /// </summary>
        public static string Employee_Modal_ControllerPositionExists_Content
        {
            get
            {
                return ResourceManager.GetString("Employee_Modal_ControllerPositionExists_Content", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Controller already configured.
        /// </summary>
        public static string Employee_Modal_ControllerPositionExists_Title
        {
            get
            {
                return ResourceManager.GetString("Employee_Modal_ControllerPositionExists_Title", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to OK.
        /// </summary>
        public static string Employee_Modal_ControllersEmployeesSaveSuccessful_Btn
        {
            get
            {
                return ResourceManager.GetString("Employee_Modal_ControllersEmployeesSaveSuccessful_Btn", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Employees assigment to controllers is updated.
        /// </summary>
        public static string Employee_Modal_ControllersEmployeesSaveSuccessful_Content
        {
            get
            {
                return ResourceManager.GetString("Employee_Modal_ControllersEmployeesSaveSuccessful_Content", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Controllers and employees saved.
        /// </summary>
        public static string Employee_Modal_ControllersEmployeesSaveSuccessful_Title
        {
            get
            {
                return ResourceManager.GetString("Employee_Modal_ControllersEmployeesSaveSuccessful_Title", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to OK.
        /// </summary>
        public static string Employee_Modal_InvalidParametars_Btn
        {
            get
            {
                return ResourceManager.GetString("Employee_Modal_InvalidParametars_Btn", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please enter Name, Surname and Personal number.
        /// </summary>
        public static string Employee_Modal_InvalidParametars_Content
        {
            get
            {
                return ResourceManager.GetString("Employee_Modal_InvalidParametars_Content", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invalid parametars.
        /// </summary>
        public static string Employee_Modal_InvalidParametars_Title
        {
            get
            {
                return ResourceManager.GetString("Employee_Modal_InvalidParametars_Title", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to OK.
        /// </summary>
        public static string Employee_Modal_NoActiveControllers_Btn
        {
            get
            {
                return ResourceManager.GetString("Employee_Modal_NoActiveControllers_Btn", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to There are no any active controllers.
        /// </summary>
        public static string Employee_Modal_NoActiveControllers_Content
        {
            get
            {
                return ResourceManager.GetString("Employee_Modal_NoActiveControllers_Content", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No active controllers.
        /// </summary>
        public static string Employee_Modal_NoActiveControllers_Title
        {
            get
            {
                return ResourceManager.GetString("Employee_Modal_NoActiveControllers_Title", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to OK.
        /// </summary>
        public static string Employee_Modal_NoControllerPosition_Btn
        {
            get
            {
                return ResourceManager.GetString("Employee_Modal_NoControllerPosition_Btn", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Controller position is not selected.
        ///
        ///Please select controller position where person can scan card.
        /// </summary>
        public static string Employee_Modal_NoControllerPosition_Content
        {
            get
            {
                return ResourceManager.GetString("Employee_Modal_NoControllerPosition_Content", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Controller position not selected.
        /// </summary>
        public static string Employee_Modal_NoControllerPosition_Title
        {
            get
            {
                return ResourceManager.GetString("Employee_Modal_NoControllerPosition_Title", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to OK.
        /// </summary>
        public static string Employee_Modal_NoPersonalNumber_Btn
        {
            get
            {
                return ResourceManager.GetString("Employee_Modal_NoPersonalNumber_Btn", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please enter Personal number.
        /// </summary>
        public static string Employee_Modal_NoPersonalNumber_Content
        {
            get
            {
                return ResourceManager.GetString("Employee_Modal_NoPersonalNumber_Content", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Personal number not set.
        /// </summary>
        public static string Employee_Modal_NoPersonalNumber_Title
        {
            get
            {
                return ResourceManager.GetString("Employee_Modal_NoPersonalNumber_Title", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to OK.
        /// </summary>
        public static string Employee_Modal_PersonalNumberExists_Btn
        {
            get
            {
                return ResourceManager.GetString("Employee_Modal_PersonalNumberExists_Btn", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Personal number is already used by employee:
        ///
        ///{0} - {1}
        ///
        ///Switch to employee tab to view existing employee and change or remove personal number.
        /// </summary>
        public static string Employee_Modal_PersonalNumberExists_Content
        {
            get
            {
                return ResourceManager.GetString("Employee_Modal_PersonalNumberExists_Content", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Personal number exists.
        /// </summary>
        public static string Employee_Modal_PersonalNumberExists_Title
        {
            get
            {
                return ResourceManager.GetString("Employee_Modal_PersonalNumberExists_Title", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to OK.
        /// </summary>
        public static string Employee_Modal_PinNumberExists_Btn
        {
            get
            {
                return ResourceManager.GetString("Employee_Modal_PinNumberExists_Btn", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Pin number is already used by employee:
        ///
        ///{0} - {1}
        ///
        ///Switch to employee tab to view existing employee and change or remove pin number.
        /// </summary>
        public static string Employee_Modal_PinNumberExists_Content
        {
            get
            {
                return ResourceManager.GetString("Employee_Modal_PinNumberExists_Content", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Pin number exists.
        /// </summary>
        public static string Employee_Modal_PinNumberExists_Title
        {
            get
            {
                return ResourceManager.GetString("Employee_Modal_PinNumberExists_Title", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Name:.
        /// </summary>
        public static string Employee_Name
        {
            get
            {
                return ResourceManager.GetString("Employee_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please enter Name.
        /// </summary>
        public static string Employee_Name_Error
        {
            get
            {
                return ResourceManager.GetString("Employee_Name_Error", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Personal number:.
        /// </summary>
        public static string Employee_PersonalNumber
        {
            get
            {
                return ResourceManager.GetString("Employee_PersonalNumber", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please enter valid Personal number.
        /// </summary>
        public static string Employee_PersonalNumber_Error1
        {
            get
            {
                return ResourceManager.GetString("Employee_PersonalNumber_Error1", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Personal number must have 5 digits.
        /// </summary>
        public static string Employee_PersonalNumber_Error2
        {
            get
            {
                return ResourceManager.GetString("Employee_PersonalNumber_Error2", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Pin:.
        /// </summary>
        public static string Employee_Pin
        {
            get
            {
                return ResourceManager.GetString("Employee_Pin", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please enter Pin.
        /// </summary>
        public static string Employee_Pin_Error
        {
            get
            {
                return ResourceManager.GetString("Employee_Pin_Error", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Surname:.
        /// </summary>
        public static string Employee_Surname
        {
            get
            {
                return ResourceManager.GetString("Employee_Surname", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please enter Surname.
        /// </summary>
        public static string Employee_Surname_Error
        {
            get
            {
                return ResourceManager.GetString("Employee_Surname_Error", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Employee.
        /// </summary>
        public static string Employee_Title
        {
            get
            {
                return ResourceManager.GetString("Employee_Title", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Add employee.
        /// </summary>
        public static string Employee_Title_Add
        {
            get
            {
                return ResourceManager.GetString("Employee_Title_Add", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Change employee data.
        /// </summary>
        public static string Employee_Title_Change
        {
            get
            {
                return ResourceManager.GetString("Employee_Title_Change", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Select working schedule:.
        /// </summary>
        public static string Employee_WorkingSchedule
        {
            get
            {
                return ResourceManager.GetString("Employee_WorkingSchedule", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please select working schedule.
        /// </summary>
        public static string Employee_WorkingSchedule_Error1
        {
            get
            {
                return ResourceManager.GetString("Employee_WorkingSchedule_Error1", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No working schedule defined in the system.
        ///Please define working schedule in Working Schedules page under Working Time Setup menu.
        /// </summary>
        public static string Employee_WorkingSchedule_Error2
        {
            get
            {
                return ResourceManager.GetString("Employee_WorkingSchedule_Error2", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Flexi time schedule.
        /// </summary>
        public static string Employee_WorkingSchedule2
        {
            get
            {
                return ResourceManager.GetString("Employee_WorkingSchedule2", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Shift schedule.
        /// </summary>
        public static string Employee_WorkingSchedule3
        {
            get
            {
                return ResourceManager.GetString("Employee_WorkingSchedule3", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Select work position:.
        /// </summary>
        public static string Employee_WorkPosition
        {
            get
            {
                return ResourceManager.GetString("Employee_WorkPosition", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please select work position.
        /// </summary>
        public static string Employee_WorkPosition_Error
        {
            get
            {
                return ResourceManager.GetString("Employee_WorkPosition_Error", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Active.
        /// </summary>
        public static string EmployeeDetails_Active
        {
            get
            {
                return ResourceManager.GetString("EmployeeDetails_Active", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Business unit:.
        /// </summary>
        public static string EmployeeDetails_BusinessUnit
        {
            get
            {
                return ResourceManager.GetString("EmployeeDetails_BusinessUnit", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Employed.
        /// </summary>
        public static string EmployeeDetails_Employed
        {
            get
            {
                return ResourceManager.GetString("EmployeeDetails_Employed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Name:.
        /// </summary>
        public static string EmployeeDetails_Name
        {
            get
            {
                return ResourceManager.GetString("EmployeeDetails_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Personal number:.
        /// </summary>
        public static string EmployeeDetails_PersonalNumber
        {
            get
            {
                return ResourceManager.GetString("EmployeeDetails_PersonalNumber", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Surname:.
        /// </summary>
        public static string EmployeeDetails_Surname
        {
            get
            {
                return ResourceManager.GetString("EmployeeDetails_Surname", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Title:.
        /// </summary>
        public static string EmployeeDetails_Title
        {
            get
            {
                return ResourceManager.GetString("EmployeeDetails_Title", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Working schedule:.
        /// </summary>
        public static string EmployeeDetails_WorkingSchedule
        {
            get
            {
                return ResourceManager.GetString("EmployeeDetails_WorkingSchedule", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Work position:.
        /// </summary>
        public static string EmployeeDetails_WorkPosition
        {
            get
            {
                return ResourceManager.GetString("EmployeeDetails_WorkPosition", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Add.
        /// </summary>
        public static string Employees_Add_btn
        {
            get
            {
                return ResourceManager.GetString("Employees_Add_btn", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to All business units.
        /// </summary>
        public static string Employees_AllBusinessUnits
        {
            get
            {
                return ResourceManager.GetString("Employees_AllBusinessUnits", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to All working schedules.
        /// </summary>
        public static string Employees_AllWorkingSchedules
        {
            get
            {
                return ResourceManager.GetString("Employees_AllWorkingSchedules", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to All work positions.
        /// </summary>
        public static string Employees_AllWorkPositions
        {
            get
            {
                return ResourceManager.GetString("Employees_AllWorkPositions", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Change.
        /// </summary>
        public static string Employees_Change_btn
        {
            get
            {
                return ResourceManager.GetString("Employees_Change_btn", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Active.
        /// </summary>
        public static string Employees_Filter_Active
        {
            get
            {
                return ResourceManager.GetString("Employees_Filter_Active", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Business unit:.
        /// </summary>
        public static string Employees_Filter_BusinessUnit
        {
            get
            {
                return ResourceManager.GetString("Employees_Filter_BusinessUnit", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Controllers &amp; Employees.
        /// </summary>
        public static string Employees_Filter_Controllers
        {
            get
            {
                return ResourceManager.GetString("Employees_Filter_Controllers", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Employed:.
        /// </summary>
        public static string Employees_Filter_Employed
        {
            get
            {
                return ResourceManager.GetString("Employees_Filter_Employed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Inactive.
        /// </summary>
        public static string Employees_Filter_Inactive
        {
            get
            {
                return ResourceManager.GetString("Employees_Filter_Inactive", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Fullname:.
        /// </summary>
        public static string Employees_Filter_Name
        {
            get
            {
                return ResourceManager.GetString("Employees_Filter_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Employees list.
        /// </summary>
        public static string Employees_Filter_Print
        {
            get
            {
                return ResourceManager.GetString("Employees_Filter_Print", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Print.
        /// </summary>
        public static string Employees_Filter_Surname
        {
            get
            {
                return ResourceManager.GetString("Employees_Filter_Surname", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to UHF cards.
        /// </summary>
        public static string Employees_Filter_SyncCards
        {
            get
            {
                return ResourceManager.GetString("Employees_Filter_SyncCards", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to UnEmployed.
        /// </summary>
        public static string Employees_Filter_Unemployed
        {
            get
            {
                return ResourceManager.GetString("Employees_Filter_Unemployed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Working schedule:.
        /// </summary>
        public static string Employees_Filter_WorkingSchedule
        {
            get
            {
                return ResourceManager.GetString("Employees_Filter_WorkingSchedule", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Work position:.
        /// </summary>
        public static string Employees_Filter_WorkPosition
        {
            get
            {
                return ResourceManager.GetString("Employees_Filter_WorkPosition", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Employed.
        /// </summary>
        public static string Employees_Header_Active
        {
            get
            {
                return ResourceManager.GetString("Employees_Header_Active", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Business unit.
        /// </summary>
        public static string Employees_Header_BusinessUnit
        {
            get
            {
                return ResourceManager.GetString("Employees_Header_BusinessUnit", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Card number.
        /// </summary>
        public static string Employees_Header_CardNumber
        {
            get
            {
                return ResourceManager.GetString("Employees_Header_CardNumber", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Employed.
        /// </summary>
        public static string Employees_Header_Employeed
        {
            get
            {
                return ResourceManager.GetString("Employees_Header_Employeed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Fingerprint.
        /// </summary>
        public static string Employees_Header_Fingerprint
        {
            get
            {
                return ResourceManager.GetString("Employees_Header_Fingerprint", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Fullname.
        /// </summary>
        public static string Employees_Header_Fullname
        {
            get
            {
                return ResourceManager.GetString("Employees_Header_Fullname", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Personal number.
        /// </summary>
        public static string Employees_Header_PersonalNumber
        {
            get
            {
                return ResourceManager.GetString("Employees_Header_PersonalNumber", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Pin.
        /// </summary>
        public static string Employees_Header_Pin
        {
            get
            {
                return ResourceManager.GetString("Employees_Header_Pin", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Working schedule.
        /// </summary>
        public static string Employees_Header_WorkingSchedule
        {
            get
            {
                return ResourceManager.GetString("Employees_Header_WorkingSchedule", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Work position.
        /// </summary>
        public static string Employees_Header_WorkPosition
        {
            get
            {
                return ResourceManager.GetString("Employees_Header_WorkPosition", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Yes.
        /// </summary>
        public static string Employees_Modal_RemoveEmployeeNotice_Btn
        {
            get
            {
                return ResourceManager.GetString("Employees_Modal_RemoveEmployeeNotice_Btn", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to This employee will be removed and all assignments to controllers will be deleted.
        ///
        ///Please confirm.
        /// </summary>
        public static string Employees_Modal_RemoveEmployeeNotice_Content
        {
            get
            {
                return ResourceManager.GetString("Employees_Modal_RemoveEmployeeNotice_Content", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Remove employee.
        /// </summary>
        public static string Employees_Modal_RemoveEmployeeNotice_Title
        {
            get
            {
                return ResourceManager.GetString("Employees_Modal_RemoveEmployeeNotice_Title", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Employees.
        /// </summary>
        public static string Employees_Title
        {
            get
            {
                return ResourceManager.GetString("Employees_Title", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to FULLNAME.
        /// </summary>
        public static string EmployeesList_Fullname
        {
            get
            {
                return ResourceManager.GetString("EmployeesList_Fullname", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to PERSONAL NUMBER.
        /// </summary>
        public static string EmployeesList_PersonalNumber
        {
            get
            {
                return ResourceManager.GetString("EmployeesList_PersonalNumber", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Employees list.
        /// </summary>
        public static string EmployeesList_Title
        {
            get
            {
                return ResourceManager.GetString("EmployeesList_Title", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Controllers are removed.
        /// </summary>
        public static string SynCards_RemovedSuccessfully
        {
            get
            {
                return ResourceManager.GetString("SynCards_RemovedSuccessfully", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Removing controllers failed.
        /// </summary>
        public static string SynCards_RemovedUnsuccessfully
        {
            get
            {
                return ResourceManager.GetString("SynCards_RemovedUnsuccessfully", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cards are written.
        /// </summary>
        public static string SynCards_WritenSuccessfully
        {
            get
            {
                return ResourceManager.GetString("SynCards_WritenSuccessfully", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Writing to cards failed.
        /// </summary>
        public static string SynCards_WritenUnsuccessfully
        {
            get
            {
                return ResourceManager.GetString("SynCards_WritenUnsuccessfully", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        public static string SyncCards_Cancel_btn
        {
            get
            {
                return ResourceManager.GetString("SyncCards_Cancel_btn", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CARD #.
        /// </summary>
        public static string SyncCards_CardNumber
        {
            get
            {
                return ResourceManager.GetString("SyncCards_CardNumber", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No connection.
        /// </summary>
        public static string SyncCards_ControllerIsOffline
        {
            get
            {
                return ResourceManager.GetString("SyncCards_ControllerIsOffline", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to POSITION.
        /// </summary>
        public static string SyncCards_ControllerPosition
        {
            get
            {
                return ResourceManager.GetString("SyncCards_ControllerPosition", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Controllers:.
        /// </summary>
        public static string SyncCards_Controllers
        {
            get
            {
                return ResourceManager.GetString("SyncCards_Controllers", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to FULLNAME.
        /// </summary>
        public static string SyncCards_Fullname
        {
            get
            {
                return ResourceManager.GetString("SyncCards_Fullname", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to OK.
        /// </summary>
        public static string SyncCards_Modal_NoControllersSelected_Btn
        {
            get
            {
                return ResourceManager.GetString("SyncCards_Modal_NoControllersSelected_Btn", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please select controller(s) where you want to add, change or remove cards.
        /// </summary>
        public static string SyncCards_Modal_NoControllersSelected_Content
        {
            get
            {
                return ResourceManager.GetString("SyncCards_Modal_NoControllersSelected_Content", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No controllers selected.
        /// </summary>
        public static string SyncCards_Modal_NoControllersSelected_Title
        {
            get
            {
                return ResourceManager.GetString("SyncCards_Modal_NoControllersSelected_Title", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to To write card place it on the card reader and click Add Cards.
        /// </summary>
        public static string SyncCards_Notice_1
        {
            get
            {
                return ResourceManager.GetString("SyncCards_Notice_1", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to To remove card place it on the card reader and click Remove Cards.
        /// </summary>
        public static string SyncCards_Notice_2
        {
            get
            {
                return ResourceManager.GetString("SyncCards_Notice_2", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Notice:.
        /// </summary>
        public static string SyncCards_Notice_Title
        {
            get
            {
                return ResourceManager.GetString("SyncCards_Notice_Title", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to PERSONAL NUMBER.
        /// </summary>
        public static string SyncCards_PersonalNumber
        {
            get
            {
                return ResourceManager.GetString("SyncCards_PersonalNumber", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sync..
        /// </summary>
        public static string SyncCards_Sync_btn
        {
            get
            {
                return ResourceManager.GetString("SyncCards_Sync_btn", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sync UHF cards.
        /// </summary>
        public static string SyncCards_Title
        {
            get
            {
                return ResourceManager.GetString("SyncCards_Title", resourceCulture);
            }
        }
    }
}
