// Stand-in for the maker's licence library (LicenseInfo): no licence is ever valid here.
namespace LicenseInfo;

public enum LicenseStatus
{
    Unknown,
    NotFound,
    TamperedLicense,
    InvalidLicense,
    LicenseOk,
    LicenseOkButNoInternetAccessSoRenewalCannotBeDetermined,
    LicenseOkSubscriptionOutDated,
    ExpiredLicense,
    LICENSED,
    LIMITED_LICENSED,
    UNLIMITED_LICENSED,
    UNLIMITED_LICENSED_UNLIMITED_SPACE
}
