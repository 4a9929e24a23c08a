/*
 * Describes the options a signed license can carry and, during validation, turns them into the
 * global switches held by AppLicenceService. DoExtraValidation first ties the license to this
 * machine by comparing its UID with both hardware ID formats. It then copies the server flag and
 * the module flags, and finally chooses between full, trial and expired status from the trial
 * date. The XML element names decide how each option is stored, so an issued license that uses an
 * old name would no longer set that option.
 */
using QLicense;
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using WorkingHours;

namespace WorkingHours.Services
{
    public class AppLicense : LicenseEntity
    {
        [DisplayName("Enable Full Version")]
        [Category("License Options")]
        [XmlElement("FullVersion")]
        [ShowInLicenseInfo(true, "Enable Full Version")]
        public Boolean FullVersion { get; set; }

        [DisplayName("Server or client")]
        [Category("License Options")]
        [XmlElement("Server")]
        [ShowInLicenseInfo(true, "Server or client")]
        public Boolean Server { get; set; }

        [DisplayName("Trial till date")]
        [Category("License Options")]
        [XmlElement("TrialTillDate")]
        [ShowInLicenseInfo(true, "Trial till date")]
        public DateTime? TrialTillDate { get; set; }

        [DisplayName("Professional version")]
        [Category("License Options")]
        [XmlElement("ProfessionalVersion")]
        [ShowInLicenseInfo(true, "Include module: ProfessionalVersion")]
        public Boolean ProfessionalVersion { get; set; }

        [DisplayName("Monthly report")]
        [Category("License Options")]
        [XmlElement("MonthlyReport")]
        [ShowInLicenseInfo(true, "Include module: MonthlyReport")]
        public Boolean MonthlyReport { get; set; }

        [DisplayName("Offset entrance in partly flexible schedule")]
        [Category("License Options")]
        [XmlElement("OffsetEntrancePartlyFlexible")]
        [ShowInLicenseInfo(true, "Include module: OffsetEntrancePartlyFlexible")]
        public Boolean OffsetEntrancePartlyFlexible { get; set; }

        [DisplayName("Flexible break partly flexible schedule")]
        [Category("License Options")]
        [XmlElement("FlexibleBreakPartlyFlexible")]
        [ShowInLicenseInfo(true, "Include module: FlexibleBreakPartlyFlexible")]
        public Boolean FlexibleBreakPartlyFlexible { get; set; }

        [DisplayName("Scheduler for deleting old events")]
        [Category("License Options")]
        [XmlElement("SchedulerForDeletingOldEvents")]
        [ShowInLicenseInfo(true, "Include module: SchedulerForDeletingOldEvents")]
        public Boolean SchedulerForDeletingOldEvents { get; set; }

        [DisplayName("Additional breaks are subtracted from total time")]
        [Category("License Options")]
        [XmlElement("AdditionalBreaksMinusTotal")]
        [ShowInLicenseInfo(true, "Include module: AdditionalBreaksMinusTotal")]
        public Boolean AdditionalBreaksMinusTotal { get; set; }

        public override LicenseStatus DoExtraValidation(out string validationMsg)
        {
            try
            {
                // validationMsg is always returned empty; the status alone carries the outcome.
                validationMsg = string.Empty;
                // A UID that matches neither the current nor the older ID format rejects the
                // license before any global switch is changed.
                if (UID != AppLicenceService.GenerateAppUserID() && UID != AppLicenceService.GenerateAppUserID_Old())
                {
                    return LicenseStatus.Invalid;
                }

                AppLicenceService.isServer = this.Server;
                // Every switch is assigned on both branches, so a later validation fully replaces
                // the results of an earlier one.
                if (this.ProfessionalVersion)
                {
                    AppLicenceService.isProfessionalVersion = true;
                    AppLicenceService.hasMonthlyReport = true;
                    AppLicenceService.hasOffsetEntrancePartlyFlexible = true;
                    AppLicenceService.hasFlexibleBreakPartlyFlexible = true;
                    AppLicenceService.hasSchedulerForDeletingOldEvents = true;
                    AppLicenceService.hasAdditionalBreaksMinusTotal = true;
                }
                else
                {
                    AppLicenceService.isProfessionalVersion = false;
                    AppLicenceService.hasMonthlyReport = this.MonthlyReport;
                    AppLicenceService.hasOffsetEntrancePartlyFlexible = this.OffsetEntrancePartlyFlexible;
                    AppLicenceService.hasFlexibleBreakPartlyFlexible = this.FlexibleBreakPartlyFlexible;
                    AppLicenceService.hasSchedulerForDeletingOldEvents = this.SchedulerForDeletingOldEvents;
                    AppLicenceService.hasAdditionalBreaksMinusTotal = this.AdditionalBreaksMinusTotal;
                }

                // The switches are set before the trial check, so they hold this license's values
                // even when the result is Invalid or TimeLimitExpired.
                if (!this.FullVersion)
                {
                    if (this.TrialTillDate == null)
                    {
                        return LicenseStatus.Invalid;
                    }

                    // The cast truncates toward zero. 2.7 days left stores 2, and −0.4 days stores
                    // 0 yet still returns TimeLimitExpired, because the comparison uses the
                    // unrounded value.
                    double days = ((DateTime)this.TrialTillDate).Subtract(DateTime.Now).TotalDays;
                    AppLicenceService.trialRemainingDays = (int)days;

                    if (days < 0)
                    {
                        return LicenseStatus.TimeLimitExpired;
                    }
                    return LicenseStatus.Trial;
                }
                else
                {
                    return LicenseStatus.Valid;
                }
            }
            catch (Exception ex)
            {
                // A logger is created only on the failure path, and the exception is then rethrown
                // to the caller.
                LoggerService log = new LoggerService(log4net.LogManager.GetLogger("AppLicense"));
                log.Error("DoExtraValidation", UserService.username, null, "", ex);
                throw ex;
            }
        }
    }
}
