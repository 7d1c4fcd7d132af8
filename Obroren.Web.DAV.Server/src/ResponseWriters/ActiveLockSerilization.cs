/*
 * Writes the lock-related live properties of one resource, each only when the property request
 * names it. These are checked-out or checked-in for non-collections, a supportedlock block, and a
 * lockdiscovery block. The optional lock info drives the checkout state and fills at most one
 * activelock entry. The supportedlock content is the same fixed content for every resource.
 */
using System.Globalization;
using Obroren.Base.Interfaces;
using Obroren.Common;

namespace Obroren.Web.DAV.Server.ResponseWriters
{
    public static class ActiveLockSerilization
    {
        #region Public Methods

        public static void Serialize(IWebWriter rw, IPropFindRequest propertyRq, ResourcePath resourcePath, LanguageExt.Option<ILockInfo> optionalLockInfo)
        {
            if (!resourcePath.IsCollectionPath())
            {
                // When a lock is present, checked-out is written only for checkout locks.
                // Checked-in is written only when there is no lock at all, so a plain write lock
                // produces neither element.
                optionalLockInfo.Match(
                    lockInfo =>
                    {
                        if (lockInfo.ForCheckOut && propertyRq.HasProp("checked-out", false))
                        {
                            // The version suffix is a fixed string, not a value read from the
                            // lock.
                            var path = resourcePath?.ToString() + "?version=000.000.000";
                            rw.WriteStartObject("checked-out");
                            rw.WriteElementString("href", path);
                            rw.WriteEndObject();
                        }
                    },
                    () =>
                    {
                        if (propertyRq.HasProp("checked-in", true))
                        {
                            rw.WriteElementString("checked-in", "");
                        }
                    });
            }

            if (propertyRq.HasProp("supportedlock", false))
            {
                // Advertises exclusive write locking only, whatever lock the resource currently
                // holds.
                rw.WriteStartObject("supportedlock");
                rw.WriteStartObject("lockentry");

                rw.WriteStartObject("lockscope");
                rw.WriteElementString("exclusive", "");
                rw.WriteEndObject();

                rw.WriteStartObject("locktype");
                rw.WriteElementString("write", "");
                rw.WriteEndObject();

                rw.WriteEndObject();
                rw.WriteEndObject();
            }

            if (propertyRq.HasProp("lockdiscovery", false))
            {
                // Written whenever it is requested; without lock info it stays empty.
                rw.WriteStartObject("lockdiscovery");

                optionalLockInfo.IfSome(
                    lockInfo =>
                    {
                        rw.WriteStartObject("activelock");

                        rw.WriteStartObject("locktype");
                        // Any value other than read or write leaves locktype as an empty object.
                        // The lockscope switch below does the same for unknown scopes.
                        switch (lockInfo.Locktype)
                        {
                            case "read":
                                rw.WriteElementString("read", "");
                                break;

                            case "write":
                                rw.WriteElementString("write", "");
                                break;

                            default:
                                break;
                        }
                        rw.WriteEndObject();

                        rw.WriteStartObject("lockscope");
                        switch (lockInfo.Lockscope)
                        {
                            case "exclusive":
                                rw.WriteElementString("exclusive", "");
                                break;

                            case "shared":
                                rw.WriteElementString("shared", "");
                                break;

                            default:
                                break;
                        }
                        rw.WriteEndObject();

                        // Writes the numeric value of the DepthType member, formatted with the
                        // invariant culture.
                        rw.WriteElementString("depth", ((int)lockInfo.Depth).ToString(CultureInfo.InvariantCulture));

                        rw.WriteStartObject("owner");
                        rw.WriteElementString("href", lockInfo.LockOwner);
                        rw.WriteEndObject();

                        // A lock of 600 seconds gives "Second-600", which is the form
                        // LockRequest.ParseTimeOut reads back.
                        rw.WriteElementString("timeout", "Second-" + lockInfo.TimeOutInSecond.ToString(CultureInfo.InvariantCulture));

                        rw.WriteStartObject("locktoken");
                        // The prefix added here is the same one that
                        // LockRequest.ParseOpaqueLockToken strips from incoming tokens.
                        rw.WriteElementString("href", "opaquelocktoken:" + lockInfo.Locktoken);
                        rw.WriteEndObject();

                        rw.WriteEndObject();
                    });

                rw.WriteEndObject();
            }
        }

        #endregion Public Methods
    }
}
