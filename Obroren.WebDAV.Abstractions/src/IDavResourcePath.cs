namespace Obroren.WebDAV.Abstractions;

using System;

/// <summary>
/// Implements IEquatable&lt;String&gt;, so a path can be compared directly with a plain string.
/// </summary>
public interface IDavResourcePath : IEquatable<String>
{
    string Value { get; set; }
    bool IsCollectionPath { get; }
    bool IsRoot { get; }
    string? ResourceName { get; }
}
