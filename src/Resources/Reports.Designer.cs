namespace WorkingHours.Resources {
    /// <summary>
    ///   Класа за локализирани низови од ресурс и др.
    /// </summary>
    // Оваа класа е автоматски создадена од страна на класата StronglyTypedResourceBuilder
    // во програмата StronglyTypedResourceBuilder преку WinRes во Visual Studio.
    // За да го додадете или отстраните членот, уредете ја .ResX датотеката, а потоа извршете повторно ResGen
    // со новата .resx датотека во Visual Studio.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Reports {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Reports() {
        }
        
        /// <summary>
        ///   Враќа кеширан ResourceManager инстанциран на оваа класа.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("WorkingHours.Resources.Reports", typeof(Reports).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Го презема тековниот CultureInfo на нишката од овој ресурс, „цврсто напишана“ класа.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string Cumulative_Filter_AllBusinessUnits {
            get {
                return ResourceManager.GetString("Cumulative_Filter_AllBusinessUnits", resourceCulture);
            }
        }
        
        public static string Cumulative_Filter_AllWorkPositions {
            get {
                return ResourceManager.GetString("Cumulative_Filter_AllWorkPositions", resourceCulture);
            }
        }
        
        public static string Cumulative_Filter_Break {
            get {
                return ResourceManager.GetString("Cumulative_Filter_Break", resourceCulture);
            }
        }
        
        public static string Cumulative_Filter_BussinessUnit {
            get {
                return ResourceManager.GetString("Cumulative_Filter_BussinessUnit", resourceCulture);
            }
        }
        
        public static string Cumulative_Filter_From {
            get {
                return ResourceManager.GetString("Cumulative_Filter_From", resourceCulture);
            }
        }
        
        public static string Cumulative_Filter_From_Error {
            get {
                return ResourceManager.GetString("Cumulative_Filter_From_Error", resourceCulture);
            }
        }
        
        public static string Cumulative_Filter_Holiday {
            get {
                return ResourceManager.GetString("Cumulative_Filter_Holiday", resourceCulture);
            }
        }
        
        public static string Cumulative_Filter_Leaves {
            get {
                return ResourceManager.GetString("Cumulative_Filter_Leaves", resourceCulture);
            }
        }
        
        public static string Cumulative_Filter_NightTime {
            get {
                return ResourceManager.GetString("Cumulative_Filter_NightTime", resourceCulture);
            }
        }
        
        public static string Cumulative_Filter_Official {
            get {
                return ResourceManager.GetString("Cumulative_Filter_Official", resourceCulture);
            }
        }
        
        public static string Cumulative_Filter_Overtime {
            get {
                return ResourceManager.GetString("Cumulative_Filter_Overtime", resourceCulture);
            }
        }
        
        public static string Cumulative_Filter_Private {
            get {
                return ResourceManager.GetString("Cumulative_Filter_Private", resourceCulture);
            }
        }
        
        public static string Cumulative_Filter_Show {
            get {
                return ResourceManager.GetString("Cumulative_Filter_Show", resourceCulture);
            }
        }
        
        public static string Cumulative_Filter_Sunday {
            get {
                return ResourceManager.GetString("Cumulative_Filter_Sunday", resourceCulture);
            }
        }
        
        public static string Cumulative_Filter_To {
            get {
                return ResourceManager.GetString("Cumulative_Filter_To", resourceCulture);
            }
        }
        
        public static string Cumulative_Filter_To_Error {
            get {
                return ResourceManager.GetString("Cumulative_Filter_To_Error", resourceCulture);
            }
        }
        
        public static string Cumulative_Filter_Unemployed {
            get {
                return ResourceManager.GetString("Cumulative_Filter_Unemployed", resourceCulture);
            }
        }
        
        public static string Cumulative_Filter_WorkPosition {
            get {
                return ResourceManager.GetString("Cumulative_Filter_WorkPosition", resourceCulture);
            }
        }
        
        public static string Cumulative_TableHeader_Breaks {
            get {
                return ResourceManager.GetString("Cumulative_TableHeader_Breaks", resourceCulture);
            }
        }
        
        public static string Cumulative_TableHeader_Employee {
            get {
                return ResourceManager.GetString("Cumulative_TableHeader_Employee", resourceCulture);
            }
        }
        
        public static string Cumulative_TableHeader_Holiday {
            get {
                return ResourceManager.GetString("Cumulative_TableHeader_Holiday", resourceCulture);
            }
        }
        
        public static string Cumulative_TableHeader_NightTime {
            get {
                return ResourceManager.GetString("Cumulative_TableHeader_NightTime", resourceCulture);
            }
        }
        
        public static string Cumulative_TableHeader_OfficialLeaves {
            get {
                return ResourceManager.GetString("Cumulative_TableHeader_OfficialLeaves", resourceCulture);
            }
        }
        
        public static string Cumulative_TableHeader_Overtime {
            get {
                return ResourceManager.GetString("Cumulative_TableHeader_Overtime", resourceCulture);
            }
        }
        
        public static string Cumulative_TableHeader_PersonalNumber {
            get {
                return ResourceManager.GetString("Cumulative_TableHeader_PersonalNumber", resourceCulture);
            }
        }
        
        public static string Cumulative_TableHeader_PrivateLeaves {
            get {
                return ResourceManager.GetString("Cumulative_TableHeader_PrivateLeaves", resourceCulture);
            }
        }
        
        public static string Cumulative_TableHeader_Regular {
            get {
                return ResourceManager.GetString("Cumulative_TableHeader_Regular", resourceCulture);
            }
        }
        
        public static string Cumulative_TableHeader_Sunday {
            get {
                return ResourceManager.GetString("Cumulative_TableHeader_Sunday", resourceCulture);
            }
        }
        
        public static string Cumulative_TableHeader_Total {
            get {
                return ResourceManager.GetString("Cumulative_TableHeader_Total", resourceCulture);
            }
        }
        
        public static string Cumulative_Title {
            get {
                return ResourceManager.GetString("Cumulative_Title", resourceCulture);
            }
        }
        
        public static string CurrentReport_Filter_Absent {
            get {
                return ResourceManager.GetString("CurrentReport_Filter_Absent", resourceCulture);
            }
        }
        
        public static string CurrentReport_Filter_AllBusinessUnits {
            get {
                return ResourceManager.GetString("CurrentReport_Filter_AllBusinessUnits", resourceCulture);
            }
        }
        
        public static string CurrentReport_Filter_AllEmployees {
            get {
                return ResourceManager.GetString("CurrentReport_Filter_AllEmployees", resourceCulture);
            }
        }
        
        public static string CurrentReport_Filter_BusinessUnit {
            get {
                return ResourceManager.GetString("CurrentReport_Filter_BusinessUnit", resourceCulture);
            }
        }
        
        public static string CurrentReport_Filter_Employee {
            get {
                return ResourceManager.GetString("CurrentReport_Filter_Employee", resourceCulture);
            }
        }
        
        public static string CurrentReport_Filter_ExportToCSV {
            get {
                return ResourceManager.GetString("CurrentReport_Filter_ExportToCSV", resourceCulture);
            }
        }
        
        public static string CurrentReport_Filter_Present {
            get {
                return ResourceManager.GetString("CurrentReport_Filter_Present", resourceCulture);
            }
        }
        
        public static string CurrentReport_Filter_Show {
            get {
                return ResourceManager.GetString("CurrentReport_Filter_Show", resourceCulture);
            }
        }
        
        public static string CurrentReport_IsAbsent {
            get {
                return ResourceManager.GetString("CurrentReport_IsAbsent", resourceCulture);
            }
        }
        
        public static string CurrentReport_IsPresent {
            get {
                return ResourceManager.GetString("CurrentReport_IsPresent", resourceCulture);
            }
        }
        
        public static string CurrentReport_Save_Error {
            get {
                return ResourceManager.GetString("CurrentReport_Save_Error", resourceCulture);
            }
        }
        
        public static string CurrentReport_TableHeader_FullName {
            get {
                return ResourceManager.GetString("CurrentReport_TableHeader_FullName", resourceCulture);
            }
        }
        
        public static string CurrentReport_TableHeader_lastEvent {
            get {
                return ResourceManager.GetString("CurrentReport_TableHeader_lastEvent", resourceCulture);
            }
        }
        
        public static string CurrentReport_TableHeader_PersonalNumber {
            get {
                return ResourceManager.GetString("CurrentReport_TableHeader_PersonalNumber", resourceCulture);
            }
        }
        
        public static string CurrentReport_TableHeader_Present {
            get {
                return ResourceManager.GetString("CurrentReport_TableHeader_Present", resourceCulture);
            }
        }
        
        public static string CurrentReport_Title {
            get {
                return ResourceManager.GetString("CurrentReport_Title", resourceCulture);
            }
        }
        
        public static string DailyReport_Filter_AllBusinessUnits {
            get {
                return ResourceManager.GetString("DailyReport_Filter_AllBusinessUnits", resourceCulture);
            }
        }
        
        public static string DailyReport_Filter_AllEmployees {
            get {
                return ResourceManager.GetString("DailyReport_Filter_AllEmployees", resourceCulture);
            }
        }
        
        public static string DailyReport_Filter_BusinessUnit {
            get {
                return ResourceManager.GetString("DailyReport_Filter_BusinessUnit", resourceCulture);
            }
        }
        
        public static string DailyReport_Filter_Date {
            get {
                return ResourceManager.GetString("DailyReport_Filter_Date", resourceCulture);
            }
        }
        
        public static string DailyReport_Filter_Employee {
            get {
                return ResourceManager.GetString("DailyReport_Filter_Employee", resourceCulture);
            }
        }
        
        public static string DailyReport_Filter_ExportToCSV {
            get {
                return ResourceManager.GetString("DailyReport_Filter_ExportToCSV", resourceCulture);
            }
        }
        
        public static string DailyReport_Filter_ExportToCSVwithDate {
            get {
                return ResourceManager.GetString("DailyReport_Filter_ExportToCSVwithDate", resourceCulture);
            }
        }
        
        public static string DailyReport_Filter_NotWorking {
            get {
                return ResourceManager.GetString("DailyReport_Filter_NotWorking", resourceCulture);
            }
        }
        
        public static string DailyReport_Filter_Show {
            get {
                return ResourceManager.GetString("DailyReport_Filter_Show", resourceCulture);
            }
        }
        
        public static string DailyReport_Filter_Working {
            get {
                return ResourceManager.GetString("DailyReport_Filter_Working", resourceCulture);
            }
        }
        
        public static string DailyReport_IsAbsent {
            get {
                return ResourceManager.GetString("DailyReport_IsAbsent", resourceCulture);
            }
        }
        
        public static string DailyReport_IsPresent {
            get {
                return ResourceManager.GetString("DailyReport_IsPresent", resourceCulture);
            }
        }
        
        public static string DailyReport_Save_Error {
            get {
                return ResourceManager.GetString("DailyReport_Save_Error", resourceCulture);
            }
        }
        
        public static string DailyReport_TableHeader_FullName {
            get {
                return ResourceManager.GetString("DailyReport_TableHeader_FullName", resourceCulture);
            }
        }
        
        public static string DailyReport_TableHeader_HasEntered {
            get {
                return ResourceManager.GetString("DailyReport_TableHeader_HasEntered", resourceCulture);
            }
        }
        
        public static string DailyReport_TableHeader_PersonalNumber {
            get {
                return ResourceManager.GetString("DailyReport_TableHeader_PersonalNumber", resourceCulture);
            }
        }
        
        public static string DailyReport_Title {
            get {
                return ResourceManager.GetString("DailyReport_Title", resourceCulture);
            }
        }
        
        public static string DataGridEvents_Added_No {
            get {
                return ResourceManager.GetString("DataGridEvents_Added_No", resourceCulture);
            }
        }
        
        public static string DataGridEvents_Added_Yes {
            get {
                return ResourceManager.GetString("DataGridEvents_Added_Yes", resourceCulture);
            }
        }
        
        public static string DataGridEvents_Changed_No {
            get {
                return ResourceManager.GetString("DataGridEvents_Changed_No", resourceCulture);
            }
        }
        
        public static string DataGridEvents_Changed_Yes {
            get {
                return ResourceManager.GetString("DataGridEvents_Changed_Yes", resourceCulture);
            }
        }
        
        public static string DataGridEvents_Removed_No {
            get {
                return ResourceManager.GetString("DataGridEvents_Removed_No", resourceCulture);
            }
        }
        
        public static string DataGridEvents_Removed_Yes {
            get {
                return ResourceManager.GetString("DataGridEvents_Removed_Yes", resourceCulture);
            }
        }
        
        public static string DataGridEvents_TebleHeader_Added {
            get {
                return ResourceManager.GetString("DataGridEvents_TebleHeader_Added", resourceCulture);
            }
        }
        
        public static string DataGridEvents_TebleHeader_Authentication {
            get {
                return ResourceManager.GetString("DataGridEvents_TebleHeader_Authentication", resourceCulture);
            }
        }
        
        public static string DataGridEvents_TebleHeader_Card {
            get {
                return ResourceManager.GetString("DataGridEvents_TebleHeader_Card", resourceCulture);
            }
        }
        
        public static string DataGridEvents_TebleHeader_Changed {
            get {
                return ResourceManager.GetString("DataGridEvents_TebleHeader_Changed", resourceCulture);
            }
        }
        
        public static string DataGridEvents_TebleHeader_Controller {
            get {
                return ResourceManager.GetString("DataGridEvents_TebleHeader_Controller", resourceCulture);
            }
        }
        
        public static string DataGridEvents_TebleHeader_Created {
            get {
                return ResourceManager.GetString("DataGridEvents_TebleHeader_Created", resourceCulture);
            }
        }
        
        public static string DataGridEvents_TebleHeader_Employee {
            get {
                return ResourceManager.GetString("DataGridEvents_TebleHeader_Employee", resourceCulture);
            }
        }
        
        public static string DataGridEvents_TebleHeader_Notice {
            get {
                return ResourceManager.GetString("DataGridEvents_TebleHeader_Notice", resourceCulture);
            }
        }
        
        public static string DataGridEvents_TebleHeader_PersonalNumber {
            get {
                return ResourceManager.GetString("DataGridEvents_TebleHeader_PersonalNumber", resourceCulture);
            }
        }
        
        public static string DataGridEvents_TebleHeader_Removed {
            get {
                return ResourceManager.GetString("DataGridEvents_TebleHeader_Removed", resourceCulture);
            }
        }
        
        public static string DataGridEvents_TebleHeader_Type {
            get {
                return ResourceManager.GetString("DataGridEvents_TebleHeader_Type", resourceCulture);
            }
        }
        
        public static string GeneralReport_Filter_AllBusinessUnits {
            get {
                return ResourceManager.GetString("GeneralReport_Filter_AllBusinessUnits", resourceCulture);
            }
        }
        
        public static string GeneralReport_Filter_AllEmployees {
            get {
                return ResourceManager.GetString("GeneralReport_Filter_AllEmployees", resourceCulture);
            }
        }
        
        public static string GeneralReport_Filter_AllWorkPositions {
            get {
                return ResourceManager.GetString("GeneralReport_Filter_AllWorkPositions", resourceCulture);
            }
        }
        
        public static string GeneralReport_Filter_Break {
            get {
                return ResourceManager.GetString("GeneralReport_Filter_Break", resourceCulture);
            }
        }
        
        public static string GeneralReport_Filter_BusinessUnit {
            get {
                return ResourceManager.GetString("GeneralReport_Filter_BusinessUnit", resourceCulture);
            }
        }
        
        public static string GeneralReport_Filter_Cumulative {
            get {
                return ResourceManager.GetString("GeneralReport_Filter_Cumulative", resourceCulture);
            }
        }
        
        public static string GeneralReport_Filter_Description {
            get {
                return ResourceManager.GetString("GeneralReport_Filter_Description", resourceCulture);
            }
        }
        
        public static string GeneralReport_Filter_Employee {
            get {
                return ResourceManager.GetString("GeneralReport_Filter_Employee", resourceCulture);
            }
        }
        
        public static string GeneralReport_Filter_EmptyDays {
            get {
                return ResourceManager.GetString("GeneralReport_Filter_EmptyDays", resourceCulture);
            }
        }
        
        public static string GeneralReport_Filter_EntranceEarlyLate {
            get {
                return ResourceManager.GetString("GeneralReport_Filter_EntranceEarlyLate", resourceCulture);
            }
        }
        
        public static string GeneralReport_Filter_ExitEarlyLate {
            get {
                return ResourceManager.GetString("GeneralReport_Filter_ExitEarlyLate", resourceCulture);
            }
        }
        
        public static string GeneralReport_Filter_From {
            get {
                return ResourceManager.GetString("GeneralReport_Filter_From", resourceCulture);
            }
        }
        
        public static string GeneralReport_Filter_From_Error {
            get {
                return ResourceManager.GetString("GeneralReport_Filter_From_Error", resourceCulture);
            }
        }
        
        public static string GeneralReport_Filter_Holiday {
            get {
                return ResourceManager.GetString("GeneralReport_Filter_Holiday", resourceCulture);
            }
        }
        
        public static string GeneralReport_Filter_Leaves {
            get {
                return ResourceManager.GetString("GeneralReport_Filter_Leaves", resourceCulture);
            }
        }
        
        public static string GeneralReport_Filter_NightTime {
            get {
                return ResourceManager.GetString("GeneralReport_Filter_NightTime", resourceCulture);
            }
        }
        
        public static string GeneralReport_Filter_Official {
            get {
                return ResourceManager.GetString("GeneralReport_Filter_Official", resourceCulture);
            }
        }
        
        public static string GeneralReport_Filter_OnlyHolidays {
            get {
                return ResourceManager.GetString("GeneralReport_Filter_OnlyHolidays", resourceCulture);
            }
        }
        
        public static string GeneralReport_Filter_Overtime {
            get {
                return ResourceManager.GetString("GeneralReport_Filter_Overtime", resourceCulture);
            }
        }
        
        public static string GeneralReport_Filter_Private {
            get {
                return ResourceManager.GetString("GeneralReport_Filter_Private", resourceCulture);
            }
        }
        
        public static string GeneralReport_Filter_Show {
            get {
                return ResourceManager.GetString("GeneralReport_Filter_Show", resourceCulture);
            }
        }
        
        public static string GeneralReport_Filter_Sunday {
            get {
                return ResourceManager.GetString("GeneralReport_Filter_Sunday", resourceCulture);
            }
        }
        
        public static string GeneralReport_Filter_To {
            get {
                return ResourceManager.GetString("GeneralReport_Filter_To", resourceCulture);
            }
        }
        
        public static string GeneralReport_Filter_To_Error {
            get {
                return ResourceManager.GetString("GeneralReport_Filter_To_Error", resourceCulture);
            }
        }
        
        public static string GeneralReport_Filter_Unemployeed {
            get {
                return ResourceManager.GetString("GeneralReport_Filter_Unemployeed", resourceCulture);
            }
        }
        
        public static string GeneralReport_Filter_Workposition {
            get {
                return ResourceManager.GetString("GeneralReport_Filter_Workposition", resourceCulture);
            }
        }
        
        public static string GeneralReport_Holiday {
            get {
                return ResourceManager.GetString("GeneralReport_Holiday", resourceCulture);
            }
        }
        
        public static string GeneralReport_NoEntrance {
            get {
                return ResourceManager.GetString("GeneralReport_NoEntrance", resourceCulture);
            }
        }
        
        public static string GeneralReport_NoExit {
            get {
                return ResourceManager.GetString("GeneralReport_NoExit", resourceCulture);
            }
        }
        
        public static string GeneralReport_NotWorkingDay {
            get {
                return ResourceManager.GetString("GeneralReport_NotWorkingDay", resourceCulture);
            }
        }
        
        public static string GeneralReport_TableFooter_Breaks {
            get {
                return ResourceManager.GetString("GeneralReport_TableFooter_Breaks", resourceCulture);
            }
        }
        
        public static string GeneralReport_TableFooter_OfficialLeaves {
            get {
                return ResourceManager.GetString("GeneralReport_TableFooter_OfficialLeaves", resourceCulture);
            }
        }
        
        public static string GeneralReport_TableFooter_PrivateLeaves {
            get {
                return ResourceManager.GetString("GeneralReport_TableFooter_PrivateLeaves", resourceCulture);
            }
        }
        
        public static string GeneralReport_TableHeader_Breaks {
            get {
                return ResourceManager.GetString("GeneralReport_TableHeader_Breaks", resourceCulture);
            }
        }
        
        public static string GeneralReport_TableHeader_Date {
            get {
                return ResourceManager.GetString("GeneralReport_TableHeader_Date", resourceCulture);
            }
        }
        
        public static string GeneralReport_TableHeader_Description {
            get {
                return ResourceManager.GetString("GeneralReport_TableHeader_Description", resourceCulture);
            }
        }
        
        public static string GeneralReport_TableHeader_EarlyLate {
            get {
                return ResourceManager.GetString("GeneralReport_TableHeader_EarlyLate", resourceCulture);
            }
        }
        
        public static string GeneralReport_TableHeader_Entrance {
            get {
                return ResourceManager.GetString("GeneralReport_TableHeader_Entrance", resourceCulture);
            }
        }
        
        public static string GeneralReport_TableHeader_Exit {
            get {
                return ResourceManager.GetString("GeneralReport_TableHeader_Exit", resourceCulture);
            }
        }
        
        public static string GeneralReport_TableHeader_Holiday {
            get {
                return ResourceManager.GetString("GeneralReport_TableHeader_Holiday", resourceCulture);
            }
        }
        
        public static string GeneralReport_TableHeader_NightTime {
            get {
                return ResourceManager.GetString("GeneralReport_TableHeader_NightTime", resourceCulture);
            }
        }
        
        public static string GeneralReport_TableHeader_Notice {
            get {
                return ResourceManager.GetString("GeneralReport_TableHeader_Notice", resourceCulture);
            }
        }
        
        public static string GeneralReport_TableHeader_OfficialLeaves {
            get {
                return ResourceManager.GetString("GeneralReport_TableHeader_OfficialLeaves", resourceCulture);
            }
        }
        
        public static string GeneralReport_TableHeader_Overtime {
            get {
                return ResourceManager.GetString("GeneralReport_TableHeader_Overtime", resourceCulture);
            }
        }
        
        public static string GeneralReport_TableHeader_PrivateLeaves {
            get {
                return ResourceManager.GetString("GeneralReport_TableHeader_PrivateLeaves", resourceCulture);
            }
        }
        
        public static string GeneralReport_TableHeader_Regular {
            get {
                return ResourceManager.GetString("GeneralReport_TableHeader_Regular", resourceCulture);
            }
        }
        
        public static string GeneralReport_TableHeader_Sunday {
            get {
                return ResourceManager.GetString("GeneralReport_TableHeader_Sunday", resourceCulture);
            }
        }
        
        public static string GeneralReport_TableHeader_Total {
            get {
                return ResourceManager.GetString("GeneralReport_TableHeader_Total", resourceCulture);
            }
        }
        
        public static string GeneralReport_Title {
            get {
                return ResourceManager.GetString("GeneralReport_Title", resourceCulture);
            }
        }
        
        public static string Monthly_TableHeader_DayTotal {
            get {
                return ResourceManager.GetString("Monthly_TableHeader_DayTotal", resourceCulture);
            }
        }
        
        public static string Monthly_TableHeader_Entrance {
            get {
                return ResourceManager.GetString("Monthly_TableHeader_Entrance", resourceCulture);
            }
        }
        
        public static string Monthly_TableHeader_Exit {
            get {
                return ResourceManager.GetString("Monthly_TableHeader_Exit", resourceCulture);
            }
        }
        
        public static string Monthly_TableHeader_Info {
            get {
                return ResourceManager.GetString("Monthly_TableHeader_Info", resourceCulture);
            }
        }
        
        public static string Monthly_TableHeader_Month_Part1 {
            get {
                return ResourceManager.GetString("Monthly_TableHeader_Month_Part1", resourceCulture);
            }
        }
        
        public static string Monthly_TableHeader_Month_Part2 {
            get {
                return ResourceManager.GetString("Monthly_TableHeader_Month_Part2", resourceCulture);
            }
        }
        
        public static string Monthly_TableHeader_Total {
            get {
                return ResourceManager.GetString("Monthly_TableHeader_Total", resourceCulture);
            }
        }
        
        public static string MonthlyReport_Filte_From {
            get {
                return ResourceManager.GetString("MonthlyReport_Filte_From", resourceCulture);
            }
        }
        
        public static string MonthlyReport_Filter_AllBusinessUnits {
            get {
                return ResourceManager.GetString("MonthlyReport_Filter_AllBusinessUnits", resourceCulture);
            }
        }
        
        public static string MonthlyReport_Filter_AllEmployees {
            get {
                return ResourceManager.GetString("MonthlyReport_Filter_AllEmployees", resourceCulture);
            }
        }
        
        public static string MonthlyReport_Filter_AllWorkPositions {
            get {
                return ResourceManager.GetString("MonthlyReport_Filter_AllWorkPositions", resourceCulture);
            }
        }
        
        public static string MonthlyReport_Filter_BusinessUnit {
            get {
                return ResourceManager.GetString("MonthlyReport_Filter_BusinessUnit", resourceCulture);
            }
        }
        
        public static string MonthlyReport_Filter_Employee {
            get {
                return ResourceManager.GetString("MonthlyReport_Filter_Employee", resourceCulture);
            }
        }
        
        public static string MonthlyReport_Filter_Show {
            get {
                return ResourceManager.GetString("MonthlyReport_Filter_Show", resourceCulture);
            }
        }
        
        public static string MonthlyReport_Filter_To {
            get {
                return ResourceManager.GetString("MonthlyReport_Filter_To", resourceCulture);
            }
        }
        
        public static string MonthlyReport_Filter_Unemployeed {
            get {
                return ResourceManager.GetString("MonthlyReport_Filter_Unemployeed", resourceCulture);
            }
        }
        
        public static string MonthlyReport_Filter_Workposition {
            get {
                return ResourceManager.GetString("MonthlyReport_Filter_Workposition", resourceCulture);
            }
        }
        
        public static string MonthlyReport_Modal_ToBeforeFrom_Btn {
            get {
                return ResourceManager.GetString("MonthlyReport_Modal_ToBeforeFrom_Btn", resourceCulture);
            }
        }
        
        public static string MonthlyReport_Modal_ToBeforeFrom_Content {
            get {
                return ResourceManager.GetString("MonthlyReport_Modal_ToBeforeFrom_Content", resourceCulture);
            }
        }
        
        public static string MonthlyReport_Modal_ToBeforeFrom_Title {
            get {
                return ResourceManager.GetString("MonthlyReport_Modal_ToBeforeFrom_Title", resourceCulture);
            }
        }
        
        public static string MonthlyReport_Title {
            get {
                return ResourceManager.GetString("MonthlyReport_Title", resourceCulture);
            }
        }
    }
}
