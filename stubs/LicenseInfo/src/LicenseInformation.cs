// Stand-in for the maker's licence library (LicenseInfo): no licence is ever valid here.
namespace LicenseInfo;

/// <summary>
/// License here always holds a new instance: all texts empty, both dates null.
/// </summary>
public class LicenseInformation
{
    public string Organization { get; set; } = string.Empty;
    public string Department { get; set; } = string.Empty;
    public string Address { get; set; } = string.Empty;
    public string City { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    public string Country { get; set; } = string.Empty;
    public string WebAddress { get; set; } = string.Empty;
    public string ContactInformation { get; set; } = string.Empty;
    public string ContactEmail { get; set; } = string.Empty;
    public string Phone { get; set; } = string.Empty;
    public string LicenseType { get; set; } = string.Empty;
    public DateTime? ExpirationDate { get; set; }
    public DateTime? SubcriptionEndDate { get; set; }
}
