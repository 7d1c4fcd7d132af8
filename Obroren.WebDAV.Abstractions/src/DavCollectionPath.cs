/*
 * Collection path type: the base constructor normalizes the value and rejects any that does not
 * end in a slash.
 */
using System.Text.Json.Serialization;
using Obroren.WebDAV.Base;

namespace Obroren.WebDAV.Abstractions;

public class DavCollectionPath : DavResourcePath, IDavCollectionPath
{
    public DavCollectionPath(string value)
        : base(value, collectionPath: true)
    {
    }
}
