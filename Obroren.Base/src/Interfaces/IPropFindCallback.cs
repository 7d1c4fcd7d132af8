/*
 * Receives resources as they are added, with one overload per resource kind.
 */
using Obroren.Abstractions;

namespace Obroren.Base.Interfaces;

public interface IPropFindCallback
{
    void OnAdd(IEntry resource);

    void OnAdd(IContainer resource);
}
