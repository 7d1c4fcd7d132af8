namespace Obroren.Base;

/// <summary>
/// This enum is for the DAV propFind request
/// </summary>
public enum PropertyRqType
{
    None,

    /// <summary>
    /// Follows the WebDAV PROPFIND bodies prop, propname and allprop, in that order.
    /// </summary>
    NamedProperties,

    PropertyNames,

    AllProperties
}
