/*
 * Describes a lock on a resource, defaulting to an exclusive write lock rooted at "/". It
 * implements ISerializable by hand: GetObjectData writes each property under a fixed key and the
 * protected constructor reads the same keys back, rebuilding the lock root as a container or entry
 * path from its trailing slash. TimeOutInSecond is derived from the stored UTC expiry.
 */
using System.Globalization;
using System.Runtime.Serialization;
using Obroren.Abstractions;
using Obroren.HelperLibrary;
using Obroren.Types;

namespace Obroren.Library;

[Serializable]
public class LockInfo : ILockInfo, ISerializable
{
    public string Locktype { get; set; } = "write";

    public string Lockscope { get; set; } = "exclusive";

    public LockDepth Depth { get; set; }

    public UserId LockOwner { get; set; }

    public UserId UserName { get; set; }

    public bool ForCheckOut { get; set; }

    public DateTime LockeduntilUTC { get; set; }

    public string Locktoken { get; set; } = string.Empty;

    public IResourcePath Lockroot { get; set; }

    /// <summary>
    /// Seconds left until LockeduntilUTC, negative once the lock has expired; Convert.ToInt32
    /// rounds to the nearest integer, so 90.4 s remaining gives 90.
    /// </summary>
    public int TimeOutInSecond
    {
        get
        {
            // DateTime.MinValue marks an unset expiry and yields 0 instead of a large negative
            // number.
            if (LockeduntilUTC == DateTime.MinValue)
                return 0;

            return Convert.ToInt32((LockeduntilUTC - DateTime.UtcNow).TotalSeconds);
        }
    }

    public LockInfo()
    {
        // Without this Lockroot would be null, since it is not initialized anywhere else for this
        // constructor.
        Lockroot = new ContainerPath("/");
    }

    void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue("LockType", Locktype);
        info.AddValue("LockScope", Lockscope);
        // Depth is stored as an invariant-culture string; GetInt32 in the constructor converts it
        // back through the serializer's converter.
        info.AddValue("Depth", ((int)Depth).ToString(CultureInfo.InvariantCulture));
        info.AddValue("LockOwner", LockOwner.ToString());
        info.AddValue("UserName", UserName.ToString());
        info.AddValue("ForCheckOut", ForCheckOut);
        info.AddValue("LockeduntilUTC", LockeduntilUTC);
        info.AddValue("Locktoken", Locktoken);
        // Only the path text is written; the container or entry type is recovered on read from its
        // trailing slash.
        info.AddValue("Lockroot", Lockroot.Value);
    }

    protected LockInfo(SerializationInfo si, StreamingContext context)
    {
        if (si == null)
        {
            throw new ArgumentNullException(nameof(si));
        }
        Locktype = si.GetString("LockType") ?? string.Empty;
        Lockscope = si.GetString("LockScope") ?? string.Empty;
        Depth = (LockDepth)si.GetInt32("Depth");
        LockOwner = (UserId)(si.GetString("LockOwner") ?? string.Empty);
        UserName = (UserId)(si.GetString("UserName") ?? string.Empty);
        ForCheckOut = si.GetBoolean("ForCheckOut");
        LockeduntilUTC = si.GetDateTime("LockeduntilUTC");
        Locktoken = si.GetString("Locktoken") ?? string.Empty;
        string Lockroot = si.GetString("Lockroot") ?? string.Empty;
        // A trailing slash means a container: "/docs/" becomes a ContainerPath, while
        // "/docs/a.txt" or an empty string becomes an EntryPath.
        if (Lockroot.EndsWith("/", StringComparison.Ordinal))
        {
            this.Lockroot = new ContainerPath(Lockroot);
        }
        else
        {
            this.Lockroot = new EntryPath(Lockroot);
        }
    }
}
