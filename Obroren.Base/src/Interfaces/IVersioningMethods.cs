/*
 * Returns the versions of a resource in a SortedList, so enumeration follows the order of the
 * string keys.
 */
using System.Collections.Generic;
using Obroren.Common;

namespace Obroren.Base.Interfaces;

public interface IVersioningMethods
{
    SortedList<string, IVersionInfo> GetAllVersions(IResourcePath resourcePath);
}
