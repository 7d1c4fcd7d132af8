/*
 * Lists the privileges a server supports as a single root, All, whose Aggregate tree holds the
 * rest. One shared instance is built lazily on first request.
 */
using System.Collections;

namespace Obroren.Base;

public class SupportedPrivilegeSet:IEnumerable<Privilege>
{
    private readonly IList<Privilege> _list;
    public IEnumerator<Privilege> GetEnumerator() => _list.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => _list.GetEnumerator();

    private SupportedPrivilegeSet()
    {
        _list = new List<Privilege>{Privileges.All};
    }

    private static SupportedPrivilegeSet? _cachedvalue;
    public static SupportedPrivilegeSet GetHierarchy() => _cachedvalue ??= new SupportedPrivilegeSet();
}
