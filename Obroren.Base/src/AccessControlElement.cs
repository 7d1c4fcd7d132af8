/*
 * Models one access control entry that grants or denies a list of privileges to a principal on a
 * resource path, and converts it to and from text. Deserialize inspects the text and picks one of
 * three readers: JSON, the pipe-separated form that SerializeOld writes, or an older bracketed
 * form. The readers wrap their parsing in try blocks and return exceptions as failed Results.
 * Neither text form stores ResourcePath, so each reader sets it from its resourcePath argument.
 * The privilege list is never null, and AddPrivilege keeps it free of repeated values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.Json.Serialization;

using Obroren.Common;
using Obroren.Functional;
using Obroren.Types;
using Obroren.HelperLibrary;


namespace Obroren.Base
{
  [Serializable]
  public class AccessControlElement : IAccessControlElement
  {
    /// <summary>
    /// Backing list for Privileges. The constructor and the setter both keep it non-null, so the
    /// methods below use it without checks.
    /// </summary>
    private IList<Privilege> _privileges;

    [JsonPropertyName("principal")]
    public PrincipalName PrincipalName { get; set; }

    [JsonIgnore]
    public ResourcePath ResourcePath { get; set; }

    [JsonIgnore]
    public bool ProtectedAce { get; set; }

    [JsonPropertyName("expirationDate")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public DateTime? ExpirationDate  { get; set; }

    [JsonPropertyName("privileges")]
    public IList<Privilege> Privileges
    {
      get => _privileges;

      // A null assignment becomes an empty list. This includes a JSON document whose privileges
      // value is null.
      set => _privileges = value ?? new List<Privilege>();
    }

    [JsonPropertyName("granted")]
    public bool Granted { get; set; } = true;

    [JsonPropertyName("propagate")]
    public bool PropagateToSubElements { get; set; } = true;

    [JsonIgnore]
    public string PasswordHash { get; set; } = string.Empty;

    [JsonPropertyName("invitationList")]
    public string InvitationList { get; set; } = string.Empty;

    #region Public methods

    public AccessControlElement()
    {
      _privileges  = new List<Privilege>();
      // The root path is only a default, and the Deserialize readers replace it with the caller's
      // path.
      ResourcePath = ResourcePath.Create("/");
    }

    public void ClearPrivileges()
    {
      _privileges.Clear();
    }

    public void AddPrivilege(Privilege privilege)
    {
      if (privilege == null)
        return;

      // Duplicates are found by comparing Value, so adding read twice leaves one entry.
      bool any = _privileges.Any(p => p.Value == privilege.Value);

      if (any == false)
      {
        _privileges.Add(privilege);
      }
    }

    public void AddPrivilegeMany(IEnumerable<Privilege> privileges)
    {
      if (privileges == null)
        return;

      foreach (var privilege in privileges)
      {
        AddPrivilege(privilege);
      }
    }

    private static DateTime? ParseExpirationDate(string[] parts)
    {
      // The date is the fourth pipe-separated field, index 3. A missing, empty or unparseable
      // field yields no expiration rather than an error.
      if (parts.Length < 4)
      {
        return null;
      }

      if (string.IsNullOrEmpty(parts[3]))
      {
        return null;
      }

      if (DateTime.TryParse(parts[3], out DateTime dt))
      {
        return DateTime.SpecifyKind(dt, DateTimeKind.Local);
      }

      return null;
    }

    public static Result<AccessControlElement> Deserialize(string value, ResourcePath resourcePath)
    {
      try
      {
        // JSON text starts with an opening brace, and anything else is treated as one of the
        // pipe-flagged forms.
        if (value.StartsWith("{"))
        {
          return DeserializeFromJsonText(value, resourcePath);
        }

        // The second character tells the formats apart. The V2 form puts a pipe right after the
        // one-character grant flag, as in +|/users/guest|read, while the V1 form runs straight
        // into the principal, as in +users.guest[read]. Text shorter than two characters throws
        // here, and the catch returns it as a failure.
        string version = value.Substring(1, 1);

        if (version != "|")
        {
          return DeserializeV1(value, resourcePath);
        }

        return DeserializeV2(value, resourcePath);
      }
      catch (Exception e)
      {
        return Result<AccessControlElement>.Fail(e);
      }
    }

    public string SerializeOld()
    {
      // Writes the layout that DeserializeV2 reads: flag, principal, comma-joined privileges,
      // expiration in UTC with the sortable u format, and invitation list, all separated by pipes.
      return string.Concat(
        Granted ? Constants.PrivilegeStatus.Granted : Constants.PrivilegeStatus.Denied,
        "|",
        (string) PrincipalName,
        "|",
        GetCommaSeperatedPrivilegeList(Privileges),
        "|",
        ExpirationDate?.ToUniversalTime().ToString("u", CultureInfo.InvariantCulture) ?? string.Empty,
        "|",
        InvitationList ?? string.Empty
      );
    }

    public string Serialize()
    {
      // ResourcePath, ProtectedAce and PasswordHash carry JsonIgnore and are left out, and
      // ExpirationDate is dropped when it is null.
      return System.Text.Json.JsonSerializer.Serialize(this);
    }

    public static Result<AccessControlElement> DeserializeFromJsonText(string value, ResourcePath resourcePath)
    {
      try
      {
        AccessControlElement? res = System.Text.Json.JsonSerializer.Deserialize<AccessControlElement>(value);

        if (res == null)
          return Result<AccessControlElement>.Fail(
            new ObrorenException(HttpStatusCode.InternalServerError, "json deserialiization error occurred."));

        // The path is not part of the JSON, so it comes from the caller.
        res.ResourcePath = resourcePath;

        return Result<AccessControlElement>.Ok(res);
      }
      catch (Exception e)
      {
        return Result<AccessControlElement>.Fail(e);
      }
    }

    public static Result<AccessControlElement> DeserializeV2(string value, ResourcePath resourcePath)
    {
      var aceResult = new AccessControlElement();

      try
      {
        string[] parts = value.Split('|');
        // Any flag other than + counts as denied.
        aceResult.Granted = parts[0] == Constants.PrivilegeStatus.Granted;
        aceResult.ResourcePath = resourcePath;
        aceResult.ProtectedAce = false;
        aceResult.PrincipalName = (PrincipalName) parts[1];
        // Names are trimmed and undefined privileges are dropped. The list is assigned directly,
        // so repeated names are not collapsed the way AddPrivilege would collapse them.
        aceResult.Privileges = parts[2].Split(',')
          .Select(privText => (Privilege) privText.Trim())
          .Where(p => p != Obroren.Base.Privileges.Undefined)
          .ToList();

        aceResult.ExpirationDate = ParseExpirationDate(parts);
        // The date and invitation fields are optional, so strings with only three fields still
        // parse.
        aceResult.InvitationList = parts.Length >= 5 ? parts[4] ?? string.Empty : string.Empty;
      }
      catch (Exception e)
      {
        return Result<AccessControlElement>.Fail(e);
      }

      return Result<AccessControlElement>.Ok(aceResult);
    }

    private static Result<AccessControlElement> DeserializeV1(string aceItem, ResourcePath resourcePath)
    {
      var aceResult = new AccessControlElement();

      try
      {
        // Expands the users. and roles. prefixes into principal paths while keeping the grant
        // flag. For example, +users.guest[read, write] becomes +/users/guest[read, write].
        string grantChar = aceItem.Substring(0, 1);
        aceItem = aceItem.Substring(1);

        if (aceItem.StartsWith("users.", StringComparison.OrdinalIgnoreCase))
        {
          aceItem = "/users/" + aceItem.Substring("users.".Length);
        }
        else if (aceItem.StartsWith("roles.", StringComparison.OrdinalIgnoreCase))
        {
          aceItem = "/roles/" + aceItem.Substring("roles.".Length);
        }

        aceItem = grantChar + aceItem;

        aceResult.Granted      = aceItem.StartsWith("+", StringComparison.OrdinalIgnoreCase);
        aceResult.ResourcePath = resourcePath;
        aceResult.ProtectedAce = false;

        int idx = aceItem.IndexOf("[", StringComparison.Ordinal);

        // The principal sits between the flag and the bracket, and the privileges sit inside the
        // brackets. In the example, idx is 13, the principal is /users/guest, and the length
        // Length - idx - 2 yields read, write without the closing bracket. With no bracket, or
        // with an empty principal, the entry gets neither a principal nor privileges.
        if (idx > 1)
        {
          aceResult.PrincipalName = (PrincipalName) (aceItem.Substring(1, idx - 1));
          string         privilegeList = aceItem.Substring(idx + 1, aceItem.Length - idx - 2);
          IList<string>  files         = privilegeList.Split(",".ToCharArray()).ToList();

          foreach (string fileName in files)
          {
            Privilege privilege = (Privilege) fileName.Trim();
            {
              if (privilege != Obroren.Base.Privileges.Undefined)
              {
                aceResult.Privileges.Add(privilege);
              }
            }
          }
        }
      }
      catch (Exception e)
      {
        return Result<AccessControlElement>.Fail(e);
      }

      return Result<AccessControlElement>.Ok(aceResult);
    }

    private static string GetCommaSeperatedPrivilegeList(IList<Privilege> privileges)
    {
      // Joins with commas and no spaces, so read and write give read,write, which DeserializeV2
      // splits back apart.
      string privList = string.Empty;

      foreach (Privilege priv in privileges)
      {
        if (!string.IsNullOrEmpty(privList))
        {
          privList += ",";
        }

        privList += (string) priv;
      }

      return privList;
    }

    #endregion
  }
}
