/*
 * Entry path type: the base constructor normalizes the value and rejects one ending in a slash.
 */
using Obroren.WebDAV.Base;

namespace Obroren.WebDAV.Abstractions;

public class DavEntryPath : DavResourcePath, IDavEntryPath
{
    public DavEntryPath(string value)
        : base(value, collectionPath: false)
    {
    }
}
