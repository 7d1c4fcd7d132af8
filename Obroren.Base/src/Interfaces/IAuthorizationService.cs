using System;
using System.Collections.Generic;
using Obroren.Abstractions;
using Obroren.Common;

namespace Obroren.Base.Interfaces;

/// <summary>
/// The owner and the ACL are passed as lookups keyed by path, not as values.
/// </summary>
public interface IAuthorizationService
{
    /// <summary>
    /// Return true if the user has the right for the given action of file or folder
    /// </summary>
    bool HasRight(UserInfo user, ResourcePath resourcePath, Func<ResourcePath, UserId> getOwner, Func<ResourcePath, IEnumerable<IAccessControlElement>> aclReader, UserAction userAction);
}
