/*
 * Holds one access-control privilege: its name, a lazily produced description, an abstract flag
 * and the privileges it aggregates; equality and ToString use only the name.
 */
using System;
using System.Collections.Generic;

namespace Obroren.WebDAV.Abstractions;

/// <summary>
/// https://www.webdav.org/specs/rfc3744.html#ace.element
/// </summary>
public class DavPrivilege: IDavPrivilege
{

    public string Value {
        get; 
        init;
        } = string.Empty;

    public Func<string> Description  {
        get; 
        init;
    } = () => string.Empty;

    public bool IsAbstract  { 
        get; 
        init; 
    }

    //https://webdav.org/specs/rfc3744.html#ace.element
    public IEnumerable<IDavPrivilege> Aggregate {
        get; 
        init;
    } = new List<IDavPrivilege>();

    /// <summary>
    /// Compares names only, ignoring case, so "Read" equals "read" whatever their Aggregate or
    /// IsAbstract; a null argument throws on other.Value.
    /// </summary>
    public bool Equals(IDavPrivilege other)
    {
        return Value.Equals(other.Value, StringComparison.OrdinalIgnoreCase);
    }

    public override string ToString()
    {
        return Value;
    }
}
