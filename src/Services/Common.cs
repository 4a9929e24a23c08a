/*
 * Declares the byte-backed enums that are shared across the program. They cover authentication
 * modes, controller commands and settings, controller models, event, leave and schedule
 * categories, logging, password results, user rights and weekdays. Many members carry a
 * LocalizedEnum attribute that names a resource key in Global or Registers, and each controller
 * model carries a ControllerMaxPosition value. Every member has an explicit value, so each one
 * keeps its number regardless of the order in which it is declared.
 */
using WorkingHours.Resources;

namespace WorkingHours.Services
{
    /// <summary>
    /// IController.WriteCard takes this enum. Its numbers differ from AuthenticationType for the
    /// same names, for example Fingerprint is 0x02 here and 0x03 there, so casting between the two
    /// enums changes the meaning.
    /// </summary>
    public enum AuthenticationByte : byte
    {
        Card = 0x00,

        Pin = 0x01,

        Fingerprint = 0x02,

        CardOrPin = 0x03,

        CardFingerprint = 0x04,

        PinFingerprint = 0x05,

        CardOrPinFingerprint = 0x06,

        CardAndPin = 0x07,

        CardAndPinFingerprint = 0x08,
    }

    /// <summary>
    /// Zero is Card, so default(AuthenticationType) reads as Card rather than as an unset value.
    /// </summary>
    public enum AuthenticationType : byte
    {
        [LocalizedEnum("AuthenticationType_Card", NameResourceType = typeof(Global))]
        Card = 0x00,

        [LocalizedEnum("AuthenticationType_Pin", NameResourceType = typeof(Global))]
        Pin = 0x01,

        [LocalizedEnum("AuthenticationType_CardWithPin", NameResourceType = typeof(Global))]
        CardWithPin = 0x02,

        [LocalizedEnum("AuthenticationType_Fingerprint", NameResourceType = typeof(Global))]
        Fingerprint = 0x03,

        [LocalizedEnum("AuthenticationType_Invalid", NameResourceType = typeof(Global))]
        Invalid = 0x04,

        [LocalizedEnum("AuthenticationType_Manual", NameResourceType = typeof(Global))]
        Manual = 0x05,

        [LocalizedEnum("AuthenticationType_Face", NameResourceType = typeof(Global))]
        Face = 0x06,

    }

    /// <summary>
    /// The values run without gaps from 0x01 to 0x0D. Zero is not a member, so a zero byte cast to
    /// this type matches no named command.
    /// </summary>
    public enum ControllerCommandType : byte
    {
        SetParametars = 0x01,

        SetRTC = 0x02,

        GetOldestEvent = 0x03,

        RemoveOldestEvent = 0x04,

        RemoveAllEvents = 0x05,

        WriteCard = 0x06,

        WriteCardFromSync = 0x07,

        RemoveCard = 0x08,

        RemoveCardForWrite = 0x09,

        RemoveCardFromSync = 0x0A,

        RemoveAllCards = 0x0B,

        WriteEventOnDisplay = 0x0C,

        Testing = 0x0D,
    }

    /// <summary>
    /// The values rise from Excellent to Offline, so a larger number means a worse state if the
    /// values are compared numerically.
    /// </summary>
    public enum ControllerCommunicationActivity : byte
    {
        Excellent = 0x01,

        Good = 0x02,

        Slow = 0x03,

        Offline = 0x04,
    }

    /// <summary>
    /// Every packet builder and ParseEvent in IController takes this value, so Standard and
    /// Extended are the only two defined choices.
    /// </summary>
    public enum ControllerDataPacketType : byte
    {
        Standard = 0x01,

        Extended = 0x02,
    }

    /// <summary>
    /// None is zero, which makes it the default for an uninitialised field of this type.
    /// </summary>
    public enum ControllerExtenderType : byte
    {
        None = 0x00,

        AR721U = 0x01,

        IsExtender = 0x02,
    }

    public enum ControllerInterfaceType : byte
    {
        [LocalizedEnum("ControllerInterfaceType_Serial", NameResourceType = typeof(Global))]
        Serial = 0x01,

        [LocalizedEnum("ControllerInterfaceType_IP", NameResourceType = typeof(Global))]
        IP = 0x02,

        [LocalizedEnum("ControllerInterfaceType_DNS", NameResourceType = typeof(Global))]
        DNS = 0x03,
    }

    /// <summary>
    /// ControllerMaxPosition gives each model a number: 32000 for both AR727 models, 16000 for
    /// AR837EF and 1024 for AR721HV3.
    /// </summary>
    public enum ControllerType : byte
    {
        [ControllerMaxPosition(32000)]
        AR727HV5 = 0x01,

        [ControllerMaxPosition(32000)]
        AR727HV3 = 0x02,

        [ControllerMaxPosition(1024)]
        AR721HV3 = 0x03,

        [ControllerMaxPosition(16000)]
        AR837EF = 0x04,
    }

    public enum EmployeesListType : byte
    {
        BusinessUnit = 0x01,

        WorkPosition = 0x02,

        WorkingSchedule = 0x03,
    }

    /// <summary>
    /// Members 0x01 to 0x08 pair an entrance with an exit, using an odd value for the entrance and
    /// the next even value for the exit.
    /// </summary>
    public enum EventType : byte
    {
        [LocalizedEnum("EventType_RegularEntrance", NameResourceType = typeof(Global))]
        RegularEntrance = 0x01,

        [LocalizedEnum("EventType_RegularExit", NameResourceType = typeof(Global))]
        RegularExit = 0x02,

        [LocalizedEnum("EventType_PauseEntrance", NameResourceType = typeof(Global))]
        PauseEntrance = 0x03,

        [LocalizedEnum("EventType_PauseExit", NameResourceType = typeof(Global))]
        PauseExit = 0x04,

        [LocalizedEnum("EventType_OfficialEntrance", NameResourceType = typeof(Global))]
        OfficialEntrance = 0x05,

        [LocalizedEnum("EventType_OfficialExit", NameResourceType = typeof(Global))]
        OfficialExit = 0x06,

        [LocalizedEnum("EventType_PrivateEntrance", NameResourceType = typeof(Global))]
        PrivateEntrance = 0x07,

        [LocalizedEnum("EventType_PrivateExit", NameResourceType = typeof(Global))]
        PrivateExit = 0x08,

        [LocalizedEnum("EventType_NotAssigned", NameResourceType = typeof(Global))]
        NotAssigned = 0x09,

        /// <summary>
        /// Extender has no LocalizedEnum attribute, unlike every other member here.
        /// </summary>
        Extender = 0x0A,
    }

    public enum EventValidityType : byte
    {
        Good = 0x01,

        Warning = 0x02,

        Error = 0x03,

        Same = 0x04,
    }

    public enum LanguageType : byte
    {
        [LocalizedEnum("LanguageType_English", NameResourceType = typeof(Global))]
        English = 0x01,

        [LocalizedEnum("LanguageType_Macedonian", NameResourceType = typeof(Global))]
        Macedonian = 0x02,

        [LocalizedEnum("LanguageType_Albanian", NameResourceType = typeof(Global))]
        Albanian = 0x03,
    }

    public enum LeaveDayType : byte
    {
        [LocalizedEnum("LeaveDayType_Working", NameResourceType = typeof(Registers))]
        Working = 0x01,

        [LocalizedEnum("LeaveDayType_NonWorking", NameResourceType = typeof(Registers))]
        NonWorking = 0x02,

        [LocalizedEnum("LeaveDayType_Holiday", NameResourceType = typeof(Registers))]
        Holiday = 0x03,
    }

    /// <summary>
    /// Other is 0x0A, so the values 0x03 to 0x09 are unused, and a stored 3 would cast to an
    /// undefined LeaveType.
    /// </summary>
    public enum LeaveType : byte
    {
        [LocalizedEnum("LeaveType_Vacation", NameResourceType = typeof(Registers))]
        Vacation = 0x01,

        [LocalizedEnum("LeaveType_Sick", NameResourceType = typeof(Registers))]
        Sick = 0x02,

        [LocalizedEnum("LeaveType_Other", NameResourceType = typeof(Registers))]
        Other = 0x0A,
    }

    /// <summary>
    /// The values rise with severity from Info (1) to Fatal (4), so a threshold can be tested with
    /// a numeric comparison.
    /// </summary>
    public enum LogLevel : byte
    {
        Info = 0x01,

        Warn = 0x02,

        Error = 0x03,

        Fatal = 0x04,
    }

    /// <summary>
    /// Starts at zero, so default(LoggerAreas) is Communication.
    /// </summary>
    public enum LoggerAreas : byte
    {
        Communication = 0x00,

        Controllers = 0x01,

        Reports = 0x02,

        Events = 0x03,
    }

    public enum PasswordCheckResult : byte
    {
        Empty = 0x01,

        NotExist = 0x02,

        Incorrect = 0x03,

        Correct = 0x04,
    }

    /// <summary>
    /// There are twenty rights numbered from 0x00 to 0x13 without gaps, so each right fits as a bit
    /// index of a 32-bit mask. GeneralReport is zero, so default(UserClaimType) equals
    /// GeneralReport.
    /// </summary>
    public enum UserClaimType : byte
    {
        [LocalizedEnum("User_AllowedActions_GeneralReport", NameResourceType = typeof(Registers))]
        GeneralReport = 0x00,

        [LocalizedEnum("User_AllowedActions_CumulativeReport", NameResourceType = typeof(Registers))]
        CumulativeReport = 0x01,

        [LocalizedEnum("User_AllowedActions_DailyReport", NameResourceType = typeof(Registers))]
        DailyReport = 0x02,

        [LocalizedEnum("User_AllowedActions_CurrentReport", NameResourceType = typeof(Registers))]
        CurrentReport = 0x03,

        [LocalizedEnum("User_AllowedActions_MonthlyReport", NameResourceType = typeof(Registers))]
        MonthlyReport = 0x04,

        [LocalizedEnum("User_AllowedActions_Events", NameResourceType = typeof(Registers))]
        Events = 0x05,

        [LocalizedEnum("User_AllowedActions_EmployeesRegister", NameResourceType = typeof(Registers))]
        EmployeesRegister = 0x06,

        [LocalizedEnum("User_AllowedActions_WorkPositionsRegister", NameResourceType = typeof(Registers))]
        WorkPositionsRegister = 0x07,

        [LocalizedEnum("User_AllowedActions_BusinessUnitsRegister", NameResourceType = typeof(Registers))]
        BusinessUnitsRegister = 0x08,

        [LocalizedEnum("User_AllowedActions_WorkingSchedulesRegister", NameResourceType = typeof(Registers))]
        WorkingSchedulesRegister = 0x09,

        [LocalizedEnum("User_AllowedActions_LeavesRegister", NameResourceType = typeof(Registers))]
        LeavesRegister = 0x0A,

        [LocalizedEnum("User_AllowedActions_HolidaysRegister", NameResourceType = typeof(Registers))]
        HolidaysRegister = 0x0B,

        [LocalizedEnum("User_AllowedActions_ControllersRegister", NameResourceType = typeof(Registers))]
        ControllersRegister = 0x0C,

        [LocalizedEnum("User_AllowedActions_UsersRegister", NameResourceType = typeof(Registers))]
        UsersRegister = 0x0D,

        [LocalizedEnum("User_AllowedActions_DatabaseSettings", NameResourceType = typeof(Registers))]
        DatabaseSettings = 0x0E,

        [LocalizedEnum("User_AllowedActions_LanguageSettings", NameResourceType = typeof(Registers))]
        LanguageSettings = 0x0F,

        [LocalizedEnum("User_AllowedActions_ActivationSettings", NameResourceType = typeof(Registers))]
        ActivationSettings = 0x10,

        [LocalizedEnum("User_AllowedActions_PasswordSettings", NameResourceType = typeof(Registers))]
        PasswordSettings = 0x11,

        [LocalizedEnum("User_AllowedActions_OtherSettings", NameResourceType = typeof(Registers))]
        OtherSettings = 0x12,

        [LocalizedEnum("User_AllowedActions_LogsSettings", NameResourceType = typeof(Registers))]
        LogsSettings = 0x13,
    }

    public enum UserLevel : byte
    {
        [LocalizedEnum("UserLevel_Administrator", NameResourceType = typeof(Global))]
        Administrator = 0x01,

        [LocalizedEnum("UserLevel_User", NameResourceType = typeof(Global))]
        User = 0x02,
    }

    /// <summary>
    /// The numbering differs from System.DayOfWeek, where Sunday is 0 and Monday is 1. Casting
    /// DayOfWeek.Sunday straight to WeekDay gives 0, which is not a member, while Monday to
    /// Saturday line up.
    /// </summary>
    public enum WeekDay : byte
    {
        Monday = 0x01,

        Tuesday = 0x02,

        Wednesday = 0x03,

        Thursday = 0x04,

        Friday = 0x05,

        Saturday = 0x06,

        Sunday = 0x07,
    }

    /// <summary>
    /// The order goes from Fixed (1) through PartlyFlexible (2) to Flexible (3).
    /// </summary>
    public enum WorkingHourType : byte
    {
        [LocalizedEnum("WorkingSchedule_Fixed", NameResourceType = typeof(Registers))]
        Fixed = 0x01,

        [LocalizedEnum("WorkingSchedule_PartlyFlexible", NameResourceType = typeof(Registers))]
        PartlyFlexible = 0x02,

        [LocalizedEnum("WorkingSchedule_Flexible", NameResourceType = typeof(Registers))]
        Flexible = 0x03,
    }
}
