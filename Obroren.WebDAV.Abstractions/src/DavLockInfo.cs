using System;
using Obroren.WebDAV.Base;

namespace Obroren.WebDAV.Abstractions;

/// <summary>
/// The defaults describe an exclusive write lock rooted at "/" with no expiry set.
/// </summary>
public class DavLockInfo : IDavLockInfo
{
    public DepthType Depth { get; set; }
    public string Locktype { get; set; } = "write";
    public string Lockscope { get; set; } = "exclusive";
    /// <summary>
    /// The canonical URL of principal initated lock
    /// @see https://www.rfc-editor.org/rfc/rfc4918#section-14.17
    /// </summary>
    public string LockOwner { get; set; } = string.Empty;
    public string UserName { get; set; } = string.Empty;
    public string Locktoken { get; set; } = string.Empty;
    public DavLockInfo()
    {
        Lockroot = new DavCollectionPath("/");
    }

    /// <summary>
    /// The 'root' of the lock-tree
    /// </summary>
    public IDavResourcePath Lockroot { get; set; }

    public bool ForCheckOut { get; set; }
    /// <summary>
    /// DateTime.MinValue means no expiry; TimeOutInSecond reports 0 for it.
    /// </summary>
    public DateTime LockeduntilUTC { get; set; }

    //https://datatracker.ietf.org/doc/html/rfc4918#section-10.7
    /// <summary>
    /// The client indicates the length of time in a Timeout header associated with the request; if that period of time expires before the lock has been refreshed, the server MAY remove the lock. If no Timeout header is received, then the server may assume a timeout value appropriate for the type of client or may reject the request
    /// </summary>
    /// <returns></returns>
    public int TimeOutInSecond()
    {
        if (LockeduntilUTC == DateTime.MinValue)
        {
            return 0;
        }
        // Compared against UtcNow, so the value must be in UTC. The result is rounded to the
        // nearest second (90.4 s left gives 90) and is negative once the time has passed. A span
        // beyond Int32 range throws OverflowException.
        return Convert.ToInt32((LockeduntilUTC - DateTime.UtcNow).TotalSeconds);
    }
}
