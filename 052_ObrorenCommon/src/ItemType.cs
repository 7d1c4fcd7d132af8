namespace Obroren.Common;

/// <summary>
/// Which kind of item an existence check looks for.
/// </summary>
public enum ItemType
{
    All,
    Resource,
    Entry,
    Container
}
