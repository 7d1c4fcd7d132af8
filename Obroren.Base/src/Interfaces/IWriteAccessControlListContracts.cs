/*
 * Declares the argument preconditions of IWriteAccessControlList.Run: neither the resource path
 * nor the access control list may be null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using Obroren.Base.Interfaces;
using Obroren.Common;

namespace Obroren.Base.Interfaces;

public sealed class IWriteAccessControlListContracts : IWriteAccessControlList
{
    /// <summary>
    /// This is an explicit interface implementation, so it is reachable only through the interface.
    /// It checks two arguments and leaves currentUser unchecked.
    /// </summary>
    void IWriteAccessControlList.Run(UserInfo currentUser, ResourcePath resource, IEnumerable<IAccessControlElement> accessControlList)
    {
        Contract.Requires<ArgumentNullException>(resource != null, "resource cannot be null.");
        Contract.Requires<ArgumentNullException>(accessControlList != null, "Access control list cannot be null.");
    }
}
