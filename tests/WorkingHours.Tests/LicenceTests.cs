/*
 * Checks how AppLicenceService and AppLicense.DoExtraValidation judge a licence, and which static
 * feature flags they set from it. The flags are static and shared, so the constructor resets them
 * before each test, and the assertions show which flags validation overwrote.
 */
using System;
using QLicense;
using WorkingHours.Services;
using Xunit;

namespace WorkingHours.Tests
{
    public class LicenceTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so this reset runs before each one.
        /// isServer starts true and every module flag starts false, so a test that expects the
        /// opposite value proves the value was written.
        /// </summary>
        public LicenceTests()
        {
            AppLicenceService.trialRemainingDays = 0;
            AppLicenceService.isServer = true;
            AppLicenceService.isProfessionalVersion = false;
            AppLicenceService.hasMonthlyReport = false;
            AppLicenceService.hasOffsetEntrancePartlyFlexible = false;
            AppLicenceService.hasFlexibleBreakPartlyFlexible = false;
            AppLicenceService.hasSchedulerForDeletingOldEvents = false;
            AppLicenceService.hasAdditionalBreaksMinusTotal = false;
        }

        /// <summary>
        /// A whitespace-only string and an encoded string that fails verification both come back
        /// Invalid.
        /// </summary>
        [Theory]
        [InlineData(" ")]
        [InlineData("PEFwcExpY2Vuc2U+PC9BcHBMaWNlbnNlPg==")]
        public void ValidateLicense_RefusesBlankAndUnverifiedLicences(string licence)
        {
            Assert.Equal(LicenseStatus.Invalid, AppLicenceService.ValidateLicense(licence));
        }

        [Fact]
        public void DoExtraValidation_LicenceOfAnotherMachine_IsInvalid()
        {
            // A UID that is not the one generated for this machine makes even a full-version
            // licence Invalid.
            AppLicense licence = new AppLicense { UID = "WH-00000-00000-00000-00000", FullVersion = true };

            Assert.Equal(LicenseStatus.Invalid, licence.DoExtraValidation(out _));
        }

        [Theory]
        [InlineData(true, null, LicenseStatus.Valid)]
        [InlineData(false, null, LicenseStatus.Invalid)]
        [InlineData(false, -1, LicenseStatus.TimeLimitExpired)]
        [InlineData(false, 10, LicenseStatus.Trial)]
        public void DoExtraValidation_StatusFollowsFullVersionAndTrialDate(bool fullVersion, int? trialDays, LicenseStatus expected)
        {
            // GenerateAppUserID makes the machine check pass, so only FullVersion and
            // TrialTillDate decide the status. A full version is Valid with no date, and no date
            // otherwise gives Invalid. A date 23 hours in the past gives TimeLimitExpired. A date
            // 10 days and an hour ahead gives Trial and stores 10 in trialRemainingDays.
            AppLicense licence = new AppLicense
            {
                UID = AppLicenceService.GenerateAppUserID(),
                FullVersion = fullVersion,
                TrialTillDate = trialDays == null ? (DateTime?)null : DateTime.Now.AddDays(trialDays.Value).AddHours(1)
            };

            Assert.Equal(expected, licence.DoExtraValidation(out _));
            if (expected == LicenseStatus.Trial)
            {
                Assert.Equal(10, AppLicenceService.trialRemainingDays);
            }
        }

        [Theory]
        [InlineData(true, false, false, false, false, false)]
        [InlineData(false, true, false, true, false, true)]
        public void DoExtraValidation_ProfessionalSetsEveryModule_OtherwiseEachFollowsItsOption(bool professional, bool monthly, bool offset, bool flexibleBreak, bool scheduler, bool additionalBreaks)
        {
            // Uses the ID from GenerateAppUserID_Old. The first row expects Professional to switch
            // every module flag on even though each option is false. The second row expects each
            // flag to copy its own option when Professional is off. Server set to false must clear
            // the isServer that the constructor set.
            AppLicense licence = new AppLicense
            {
                UID = AppLicenceService.GenerateAppUserID_Old(),
                FullVersion = true,
                Server = false,
                ProfessionalVersion = professional,
                MonthlyReport = monthly,
                OffsetEntrancePartlyFlexible = offset,
                FlexibleBreakPartlyFlexible = flexibleBreak,
                SchedulerForDeletingOldEvents = scheduler,
                AdditionalBreaksMinusTotal = additionalBreaks
            };

            licence.DoExtraValidation(out _);

            Assert.False(AppLicenceService.isServer);
            Assert.Equal(professional, AppLicenceService.isProfessionalVersion);
            Assert.Equal(professional || monthly, AppLicenceService.hasMonthlyReport);
            Assert.Equal(professional || offset, AppLicenceService.hasOffsetEntrancePartlyFlexible);
            Assert.Equal(professional || flexibleBreak, AppLicenceService.hasFlexibleBreakPartlyFlexible);
            Assert.Equal(professional || scheduler, AppLicenceService.hasSchedulerForDeletingOldEvents);
            Assert.Equal(professional || additionalBreaks, AppLicenceService.hasAdditionalBreaksMinusTotal);
        }
    }
}
