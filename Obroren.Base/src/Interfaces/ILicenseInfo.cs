using System;
using LanguageExt.Common;

namespace Obroren.Base.Interfaces;

/// <summary>
/// License info for the Obroren application.
/// This info stored in an encrypted file on the disk
/// </summary>
public interface ILicenseInfo
{
    /// <summary>
    /// Every member is get-only, so license data cannot be changed through this interface.
    /// </summary>
    Guid LicenseId { get; }

    /// <summary>
    /// License creation date
    /// </summary>
    DateTime LicenseDate { get; }

    string ApplicationName { get; }

    string WebSite { get; }

    /// <summary>
    /// A plain string, not the VersionNumber type used for document versions.
    /// </summary>
    string VersionNumber { get; }

    string CopyRightInfo { get; }

    string Organization { get; }

    string Contact { get; }

    /// <summary>
    /// Subscription end date
    /// </summary>
    DateTime SubcriptionEndDate { get; }

    string Options { get; }

    /// <summary>
    /// Any additional validation data to check license authenticity
    /// </summary>
    string ValidationData { get; }
}
