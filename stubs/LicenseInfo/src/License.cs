// Stand-in for the maker's licence library (LicenseInfo): it always refuses. Any text gives
// NotFound (empty) or InvalidLicense (anything else); nothing makes it grant a licence.
namespace LicenseInfo;

public class License
{
    private License(LicenseStatus status, string message)
    {
        LicenseStatus = status;
        LicenseMessage = message;
    }

    public LicenseStatus LicenseStatus { get; }
    public string LicenseMessage { get; }
    public LicenseInformation LicenseInformation { get; } = new LicenseInformation();

    public static License Deserialize(string licenseText) => string.IsNullOrWhiteSpace(licenseText)
        ? new License(LicenseStatus.NotFound, "License not found.")
        : new License(LicenseStatus.InvalidLicense, "License is not valid.");
}
