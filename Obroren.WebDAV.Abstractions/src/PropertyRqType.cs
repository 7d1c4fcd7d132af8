namespace Obroren.WebDAV.Abstractions;

/// <summary>
/// Kinds of property request, numbered 0 to 3; None is 0, so it is the default value.
/// </summary>
public enum PropertyRqType
{
    None = 0,
    NamedProperties = 1,
    PropertyNames = 2,
    AllProperties = 3
}
