/*
 * String helpers for the entry extension methods: the extension is the text from the last dot,
 * taken only when that dot follows the last slash, and the file name is the text after the last
 * slash.
 */
using System;

namespace Obroren.WebDAV.Abstractions;

internal static class ResourcePathHelper
{
    public static string GetExtension(string resourceName)    
    {
        var pos = resourceName.LastIndexOf('.');
        // "/a.b/c" returns empty because its dot sits in a folder segment; "/c.tar.gz" returns
        // ".gz".
        if (pos > -1 && pos > resourceName.LastIndexOf('/'))
        {
            return resourceName[pos..];
        }
        return string.Empty;
    }
    public static string GetFileName(string resourceName)    
    {
        var pos = resourceName.LastIndexOf('/');
        if (pos > -1)
        {
            return resourceName[(pos + 1)..];
        }
        return resourceName;
    }
}
