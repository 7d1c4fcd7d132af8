/*
 * Writes the version checkout state and the lock discovery property of one resource from its lock
 * info. Checkout state is written only for non-collection paths and only when requested:
 * checked-in when there is no lock info, and checked-out with a workspace href when the lock is a
 * checkout. Lock discovery, when requested, is an empty element without lock info, or holds a
 * single activelock describing type, scope, depth, owner, timeout and token.
 */
using Obroren.WebDAV.Abstractions;
using Obroren.WebDAV.Base;
using Obroren.WebDAV.ResponseWriters;
using System.Globalization;
using System.Threading.Tasks;

namespace Obroren.WebDAV.Serilizaition
{
    /// <summary>
    /// A DAV lock object provides access control to a Resource. 
    /// https://msdn.microsoft.com/en-us/library/aa143361(v=exchg.65).aspx
    /// </summary>
    public static class ActiveLockSerilization
    {
        /// <summary>
        /// checked-out-resource 
        /// https://tools.ietf.org/html/rfc3253#section-9.2.4
        /// </summary>
        public static async Task SerializeAsync(IWebWriter rw, IPropFindRequest propertyRq, IDavResourcePath resourcePath, IDavLockInfo lockInfo)
        {
            if (!resourcePath.IsCollectionPath)
            {
                //Returns all checked-in state where checkedincheckedout == false 
                if (lockInfo == null)
                {
                    if (propertyRq.IsPropRequested("checked-in", true))
                    {
                        await rw.WriteElementStringAsync("checked-in", "");
                    }
                }
                else
                {

                    // A lock that is not for checkout writes neither checked-in nor checked-out.
                    if (lockInfo.ForCheckOut)
                    {
                        if (propertyRq.IsPropRequested("checked-out", false))
                        {
                            // The href is the path's string form with a fixed version query
                            // appended, e.g. a path printing as '/a.txt' gives
                            // '/a.txt?version=000.000.000'.
                            string workspaceLocation = resourcePath?.ToString() + "?version=000.000.000";
                            await rw.WriteStartObjectAsync("checked-out", false);
                            await rw.WriteElementStringAsync("href", workspaceLocation);
                            await rw.WriteEndObjectAsync(); //checked-out
                        }
                    }

                }
            }

            if (propertyRq.IsPropRequested("lockdiscovery", false))
            {
                await rw.WriteStartObjectAsync("lockdiscovery", false);
                if (lockInfo != null)
                {
                    await rw.WriteStartObjectAsync("activelock", false);
                    await rw.WriteStartObjectAsync("locktype", false);
                    // Only 'read' and 'write' produce a child; any other lock type leaves locktype
                    // empty, and lockscope below behaves the same for values other than
                    // 'exclusive' and 'shared'.
                    switch (lockInfo.Locktype)
                    {
                        case "read":
                            await rw.WriteElementStringAsync("read", "");
                            break;
                        case "write":
                            await rw.WriteElementStringAsync("write", "");
                            break;
                    }
                    await rw.WriteEndObjectAsync();


                    await rw.WriteStartObjectAsync("lockscope", false);
                    switch (lockInfo.Lockscope)
                    {
                        case "exclusive":
                            await rw.WriteElementStringAsync("exclusive", "");
                            break;
                        case "shared":
                            await rw.WriteElementStringAsync("shared", "");
                            break;
                    }
                    await rw.WriteEndObjectAsync();//lockscope

                    // Depth is written as its underlying integer value, formatted with the
                    // invariant culture.
                    await rw.WriteElementStringAsync("depth", ((int)lockInfo.Depth).ToString(CultureInfo.InvariantCulture));

                    await rw.WriteStartObjectAsync("owner", false);
                    await rw.WriteElementStringAsync("href", lockInfo.LockOwner);
                    await rw.WriteEndObjectAsync();// owner

                    // The timeout takes the form 'Second-' plus the seconds, e.g. 3600 gives
                    // 'Second-3600'.
                    await rw.WriteElementStringAsync("timeout", "Second-" + lockInfo.TimeOutInSecond().ToString(CultureInfo.InvariantCulture));

                    await rw.WriteStartObjectAsync("locktoken", false);
                    // The stored token is prefixed with the opaquelocktoken scheme, so token 'abc'
                    // becomes 'opaquelocktoken:abc'.
                    await rw.WriteElementStringAsync("href", "opaquelocktoken:" + lockInfo.Locktoken);
                    await rw.WriteEndObjectAsync(); // locktoken

                    await rw.WriteEndObjectAsync();
                }
                await rw.WriteEndObjectAsync();
            }
        }
    }
}
