/*
 * Builds claims principals and reads identity facts back out of them. CreateClaimsPrincipalX
 * stores the user name under three claim types and adds one claim per role and one per extra
 * property, all typed as XML Schema strings. The extension methods then read the name,
 * authentication state, email and roles from such principals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Claims;
using System.Security.Principal;

using Obroren.Types;

namespace Obroren.Base
{
  public static class ClaimsPrincipalExtensions
  {
    public static ClaimsPrincipal CreateClaimsPrincipalX(string userName, string authenticationType, IEnumerable<RoleId> roles,
      Dictionary<string, string> properties)
    {
      var claims = new List<Claim>()
      {
        new Claim(ClaimTypes.NameIdentifier, userName, @"http://www.w3.org/2001/XMLSchema#string"),
        new Claim(ClaimTypes.Name, userName, @"http://www.w3.org/2001/XMLSchema#string"),
        new Claim(ClaimTypes.GivenName, userName, @"http://www.w3.org/2001/XMLSchema#string")
      };

      // Null roles or properties are skipped, which leaves only the three name claims.
      if (roles != null)
      {
        foreach (RoleId role in roles)
        {
          claims.Add(new Claim(ClaimTypes.Role, (string) role, @"http://www.w3.org/2001/XMLSchema#string"));
        }
      }

      if (properties != null)
      {
        foreach (var property in properties)
        {
          claims.Add(new Claim(property.Key, property.Value, @"http://www.w3.org/2001/XMLSchema#string"));
        }
      }

      // A non-empty authenticationType makes the identity report IsAuthenticated as true, and
      // IsAuthenticated and IsGuest below depend on that.
      var claimsIdentity = new ClaimsIdentity(claims, authenticationType);

      return new ClaimsPrincipal(claimsIdentity);
    }

    public static bool IsAuthenticated(this ClaimsPrincipal claimsPrincipal)
    {
      // A principal with no identity counts as not authenticated, and IsGuest counts it as a
      // guest.
      return claimsPrincipal.Identity?.IsAuthenticated ?? false;
    }

    public static bool IsGuest(this ClaimsPrincipal claimsPrincipal)
    {
      return (claimsPrincipal.Identity?.IsAuthenticated ?? false) == false;
    }

    public static UserId UserId(this ClaimsPrincipal claimsPrincipal)
    {
      // A missing principal, identity or name gives an empty UserId.
      var id = claimsPrincipal?.Identity?.Name ?? string.Empty;
      
      return (UserId) id;
    }
    
    public static string EmailAddress(this ClaimsPrincipal claimsPrincipal)
    {
      // Only the first email claim is used, and no email claim gives an empty string.
      // CreateClaimsPrincipalX writes one only when the properties include the email claim type as
      // a key.
      var email = claimsPrincipal.Claims
        .Where(q => q.Type == ClaimTypes.Email)
        .Select(q => q.Value)
        .FirstOrDefault();

      return email ?? string.Empty;
    }

    public static bool IsNameEquals(this ClaimsPrincipal claimsPrincipal, string other)
    {
      // The comparison ignores case, and a missing name compares as the empty string.
      bool isEqual = other.Equals(
        claimsPrincipal?.Identity?.Name ?? string.Empty,
        StringComparison.OrdinalIgnoreCase
      );

      return isEqual;
    }

    /// <summary>
    /// Reads the Role claims that CreateClaimsPrincipalX writes. The query runs again on each
    /// enumeration.
    /// </summary>
    public static IEnumerable<string> Roles(this ClaimsPrincipal claimsPrincipal)
    {
      IEnumerable<string> roles = claimsPrincipal.Claims
        .Where(q => q.Type == ClaimTypes.Role)
        .Select(q => q.Value);

      return roles;
    }
  }
}
