// Stand-in for the QLicense library's LicenseHandler: no signing key exists here, so every licence is refused.
using System;

namespace QLicense
{
    public static class LicenseHandler
    {
        public static LicenseEntity ParseLicenseFromBASE64String(Type licenseObjType, string licenseString, byte[] certPubKeyData, out LicenseStatus licStatus, out string validationMsg)
        {
            licStatus = LicenseStatus.Invalid;
            validationMsg = "The licence cannot be verified.";
            return null;
        }
    }
}
