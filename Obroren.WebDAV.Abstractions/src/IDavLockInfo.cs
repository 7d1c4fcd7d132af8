namespace Obroren.WebDAV.Abstractions;

/// <summary>
/// Describes one lock: its root, scope, type, token, owner, user and depth, with LockeduntilUTC as
/// a UTC expiry and TimeOutInSecond as a timeout in seconds.
/// </summary>
public interface IDavLockInfo
{
    DepthType Depth { get; set; }
    bool ForCheckOut { get; set; }
    DateTime LockeduntilUTC { get; set; }
    IDavResourcePath Lockroot { get; set; }
    string Lockscope { get; set; }
    string Locktoken { get; set; }
    string Locktype { get; set; }
    string LockOwner {get;set; }
    string UserName { get; set; }

    int TimeOutInSecond();
}
