/*
 * Stores an access control list for a resource path on behalf of the acting user.
 */
using System.Collections.Generic;
using Obroren.Common;

namespace Obroren.Base.Interfaces;

public interface IWriteAccessControlList
{
    void Run(UserInfo currentUser, ResourcePath resourcePath, IEnumerable<IAccessControlElement> accessControlList);
}
