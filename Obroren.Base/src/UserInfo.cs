/*
 * Identity types. UserId and RoleId wrap a string, compare case-insensitively, convert implicitly
 * to and from string, and use a string JSON converter. UserInfo is an entry under "/users/" that
 * carries the id, an authentication flag, roles and properties, and Roles wraps a copy of a
 * RoleInfo sequence. A null or empty user name falls back to the guest account name for both the
 * path and the id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Obroren.Abstractions;
using Obroren.Common;
using Newtonsoft.Json;

namespace Obroren.Base;

/// <summary>
/// Correspond to a user in the system
/// </summary>
[Serializable]
[JsonConverter(typeof(StringJsonConverter<UserId>))]
public readonly struct UserId(string value) : IEquatable<string>
{
    /// <summary>
    /// A null constructor argument becomes empty. A default(UserId) skips this initializer and
    /// keeps a null field, which ToString maps to empty as well.
    /// </summary>
    private readonly string _value = value ?? string.Empty;

    public UserId(SerializationInfo info, StreamingContext text) : this(info.GetString("value"))
    {
    }

    public override string ToString()
    {
        return _value ?? string.Empty;
    }

    public bool Equals(string other)
    {
        // The comparison is ordinal and ignores case, so "Admin" matches "admin". The argument
        // must not be null, because ToString is called on it.
        return other.ToString().Equals(_value, StringComparison.OrdinalIgnoreCase);
    }

    public override bool Equals(object obj)
    {
        // Only a boxed UserId can be equal here. A string passed as object returns false, even
        // where Equals(string) would match.
        return obj is UserId && this == (UserId)obj;
    }

    public override int GetHashCode()
    {
        // Hashes with the same case-insensitive comparer that == uses, so "Bob" and "BOB" produce
        // equal hashes.
        return StringComparer.OrdinalIgnoreCase.GetHashCode(ToString());
    }

    public static bool operator ==(UserId x, UserId y)
    {
        return x.ToString().Equals(y.ToString(), StringComparison.OrdinalIgnoreCase);
    }

    public static bool operator !=(UserId x, UserId y)
    {
        return !(x == y);
    }

    /// <summary>
    /// Implicit converstion from the string
    /// </summary>
    public static implicit operator UserId(string value)
    {
        // A null string gives an empty id, not null.
        return new UserId(value);
    }

    /// <summary>
    /// Implicit converstion to the string
    /// </summary>
    public static implicit operator string(UserId userId)
    {
        return userId.ToString();
    }
}

/// <summary>
/// Correpond to user info in the system
/// </summary>
[Serializable]
public class UserInfo : Entry
{
    /// <summary>
    /// User name
    /// </summary>
    public readonly UserId UserId;

    /// <summary>
    /// Authenticated by the application
    /// </summary>
    public readonly bool IsAuthenticated;

    /// <summary>
    /// Roles of the user
    /// </summary>
    public readonly Roles Roles;

    public readonly Dictionary<string, string> Properties;

    /// <summary>
    /// The path uses the same guest fallback as UserId, so a null name gives "/users/" followed by
    /// the guest name. The remaining base arguments are fixed values.
    /// </summary>
    public UserInfo(string userName, bool isAuthenticated, IEnumerable<RoleInfo> roles, Dictionary<string, string> properties) : base(new EntryPath("/users/" + (string.IsNullOrEmpty(userName) ? Constants.PrimaryAccountName.Guest : userName)), DateTime.MinValue, DateTime.MinValue, false, false, 0L, string.Empty)
    {
        UserId = string.IsNullOrEmpty(userName) ? Constants.PrimaryAccountName.Guest : userName;
        // A null name makes the lifted comparison null > 0 evaluate to false, and an empty name
        // gives 0 > 0, also false. Either way the user is not authenticated, even when
        // isAuthenticated is true.
        IsAuthenticated = userName?.Length > 0 & isAuthenticated;
        // Copies the incoming sequence, so later changes to the caller's list are not reflected
        // here. A null sequence gives an empty list.
        Roles = new Roles(roles);
        Properties = properties ?? new Dictionary<string, string>();
    }
}

/// <summary>
/// A mutable struct. In default(Roles) the list is null, and every member replaces it with an empty
/// list before use.
/// </summary>
public struct Roles : IEquatable<IList<RoleInfo>>, IEnumerable<RoleInfo>
{
    private IList<RoleInfo> _roles;

    public Roles(IEnumerable<RoleInfo> roles)
    {
        _roles = new List<RoleInfo>(roles ?? new List<RoleInfo>());
    }

    public bool Equals(IList<RoleInfo> other)
    {
        if (_roles == null)
            _roles = new List<RoleInfo>();

        if (other == null)
            return false;

        if (other.Count != _roles.Count)
            return false;

        // Compares role ids case-insensitively by position, so the same roles in a different order
        // are not equal.
        for (var c = 0; c < _roles.Count; c++)
        {
            if (!_roles[c].RoleId.Equals((string)other[c].RoleId))
                return false;
        }

        return true;
    }

    public System.Collections.Generic.IEnumerator<RoleInfo> GetEnumerator()
    {
        if (_roles == null)
            _roles = new List<RoleInfo>();

        return _roles.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        if (_roles == null)
            _roles = new List<RoleInfo>();

        return _roles.GetEnumerator();
    }
}

/// <summary>
/// The same case-insensitive string wrapper as UserId, but it also implements ISerializable and
/// writes its own value.
/// </summary>
[Serializable]
[JsonConverter(typeof(StringJsonConverter<RoleId>))]
public readonly struct RoleId(string value) : IEquatable<string>, ISerializable
{
    private readonly string _value = value ?? string.Empty;

    public RoleId(SerializationInfo info, StreamingContext text) : this(info.GetString("value"))
    {
    }

    public override string ToString()
    {
        return !string.IsNullOrEmpty(_value) ? _value : string.Empty;
    }

    public bool Equals(string other)
    {
        return other.ToString().Equals(_value, StringComparison.OrdinalIgnoreCase);
    }

    public override bool Equals(object obj)
    {
        return obj is RoleId && this == (RoleId)obj;
    }

    public override int GetHashCode()
    {
        return StringComparer.OrdinalIgnoreCase.GetHashCode(ToString());
    }

    public static bool operator ==(RoleId x, RoleId y)
    {
        return x.ToString().Equals(y.ToString(), StringComparison.OrdinalIgnoreCase);
    }

    public static bool operator !=(RoleId x, RoleId y)
    {
        return !(x == y);
    }

    /// <summary>
    /// Implicit converstion from the string
    /// </summary>
    public static implicit operator RoleId(string value)
    {
        return new RoleId(value);
    }

    /// <summary>
    /// Implicit converstion to the string
    /// </summary>
    public static implicit operator string(RoleId userId)
    {
        return userId.ToString();
    }

    /// <summary>
    /// Writes under the name the deserialization constructor reads, so a RoleId round-trips through
    /// ISerializable.
    /// </summary>
    void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue("value", ToString());
    }
}
