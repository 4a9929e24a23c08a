// Stand-in for the QLicense library's ShowInLicenseInfoAttribute: marks a licence option shown in the licence details.
using System;

namespace QLicense
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ShowInLicenseInfoAttribute : Attribute
    {
        public ShowInLicenseInfoAttribute(bool showInLicenseInfo, string displayAs)
        {
            ShowInLicenseInfo = showInLicenseInfo;
            DisplayAs = displayAs;
        }

        public bool ShowInLicenseInfo { get; }

        public string DisplayAs { get; }
    }
}
