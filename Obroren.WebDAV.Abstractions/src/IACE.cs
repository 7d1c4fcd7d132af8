/*
 * Contract for one access-control entry: a principal granted or denied a set of privilege names on
 * a resource path, with optional expiry, propagation and invitation data.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;
using Obroren.Functional;
using Microsoft.AspNetCore.Http;

namespace Obroren.WebDAV.Abstractions;

public interface IACE
{
    bool ProtectedAce { get; init; }
    string PrincipalName { get; init; }
    bool Granted { get; init; }
    List<string> Privileges { get; init; }
    IDavResourcePath ResourcePath{ get; init; }
    DateTime? ExpirationDate { get; init; }
    bool Propagated { get; init; }
    string InvitationList  { get; init; }
}
