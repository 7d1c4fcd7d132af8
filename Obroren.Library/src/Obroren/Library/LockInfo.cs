/*
 * Holds one lock's settings and supports binary-style custom serialization. A new lock defaults to
 * an exclusive write lock rooted at "/". The serializer writes every field as a named value, and
 * the protected constructor reads the same names back, rebuilding typed values from strings where
 * needed.
 */
using Obroren.Abstractions;
using Obroren.Types;
using System.Globalization;
using System.Runtime.Serialization;

namespace Obroren.Library
{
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
        /// Seconds left until the lock expires. It returns 0 when no expiry was set (MinValue) and
        /// a negative number once the time has passed. Convert.ToInt32 rounds to the nearest whole
        /// number, with ties going to even: 90.4 seconds left gives 90, and 2.5 gives 2. An expiry
        /// more than about 68 years away overflows Int32 and throws.
        /// </summary>
        public int TimeOutInSecond
        {
            get
            {
                if (LockeduntilUTC == DateTime.MinValue)
                    return 0;
                return Convert.ToInt32((LockeduntilUTC - DateTime.UtcNow).TotalSeconds);
            }
        }

        public LockInfo()
        {
            Lockroot = new ContainerPath("/");
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("LockType", Locktype);
            info.AddValue("LockScope", Lockscope);
            // Depth is stored as an invariant-culture digit string, and GetInt32 in the
            // constructor converts it back to a number.
            info.AddValue("Depth", ((int)Depth).ToString(CultureInfo.InvariantCulture));
            info.AddValue("LockOwner", LockOwner.ToString());
            info.AddValue("UserName", UserName.ToString());
            info.AddValue("ForCheckOut", ForCheckOut);
            info.AddValue("LockeduntilUTC", LockeduntilUTC);
            info.AddValue("Locktoken", Locktoken);
            // Only the path text is kept. The constructor decides the path type from the trailing
            // slash.
            info.AddValue("Lockroot", Lockroot.Value);
        }
        protected LockInfo(SerializationInfo si, StreamingContext context)
        {
            if (si == null)
                throw new ArgumentNullException(nameof(si));
            // A missing or null string is replaced with empty, so the properties are never null
            // after deserialization.
            Locktype = si.GetString("LockType") ?? string.Empty;
            Lockscope = si.GetString("LockScope") ?? string.Empty;
            Depth = (LockDepth)si.GetInt32("Depth");
            LockOwner = (UserId)(si.GetString("LockOwner") ?? string.Empty);
            UserName = (UserId)(si.GetString("UserName") ?? string.Empty);
            ForCheckOut = si.GetBoolean("ForCheckOut");
            LockeduntilUTC = si.GetDateTime("LockeduntilUTC");
            Locktoken = si.GetString("Locktoken") ?? string.Empty;
            var path = si.GetString("Lockroot") ?? string.Empty;
            // A path ending in '/' becomes a ContainerPath, and anything else becomes an
            // EntryPath. An empty stored path therefore becomes an EntryPath.
            Lockroot = path.EndsWith('/') ? new ContainerPath(path) : new EntryPath(path);
        }
    }
}
