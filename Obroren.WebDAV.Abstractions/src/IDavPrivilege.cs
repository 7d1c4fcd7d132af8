namespace Obroren.WebDAV.Abstractions;

/// <summary>
/// A privilege can be abstract and aggregate other privileges, which gives a tree; Description is a
/// Func, so its text is produced on demand.
/// </summary>
public interface IDavPrivilege
{
    string Value { get; }
    Func<string> Description { get; }
    bool IsAbstract { get; }

    IEnumerable<IDavPrivilege> Aggregate { get; }

    bool Equals(IDavPrivilege other);
    string ToString();
}
