// Stand-in for the QLicense library's LicenseStatus: the outcomes of a licence check.
namespace QLicense
{
    public enum LicenseStatus
    {
        Unknown,
        Valid,
        Invalid,
        Trial,
        TimeLimitExpired
    }
}
