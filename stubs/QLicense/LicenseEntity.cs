// Stand-in for the QLicense library's LicenseEntity: the base of a licence, bound to one machine by its UID.
namespace QLicense
{
    public abstract class LicenseEntity
    {
        public string UID { get; set; }

        public abstract LicenseStatus DoExtraValidation(out string validationMsg);
    }
}
