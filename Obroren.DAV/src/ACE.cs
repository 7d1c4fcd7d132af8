/*
 * Holds one access control entry: a principal, the resource path it applies to, grant or deny, and
 * the privilege names it covers.
 */
using System;
using Obroren.HelperLibrary;
using Obroren.Types;
using Obroren.WebDAV.Abstractions;
using System.Collections.Generic;


namespace Obroren.DAV;

internal class ACE : IACE
{
    public string PrincipalName { get; init; }
    public bool Granted { get; init; }
    public List<string> Privileges { get; init; }
    public bool ProtectedAce { get; init; }
    public IDavResourcePath ResourcePath { get; init; }
    public DateTime? ExpirationDate { get; init; }
    public bool Propagated { get; init; }
    public string InvitationList { get; init; }

    /// <summary>
    /// Sets only the four core members; the other init-only properties keep their defaults unless
    /// an object initializer sets them.
    /// </summary>
    public ACE(string principalName, IDavResourcePath appliedResourcePath, bool granted, List<string> privileges)
    {
        PrincipalName = principalName;
        ResourcePath = appliedResourcePath;
        Granted = granted;
        Privileges = privileges;
    }
}
