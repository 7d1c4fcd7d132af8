/*
 * Routes a resource path to the registered repository service that handles its root segment.
 * Services are kept in registration order. Lookup lowercases the root and returns the first
 * service whose ManagedPaths contains it, otherwise it throws a NotFound error. ExistingRepos
 * lists every managed path of every service in lowercase.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net;
using Obroren.Base;
using Obroren.Common;
using Obroren.Types;
namespace Obroren.Services.Storage;

public class RepoServiceContainer: IRepoServiceContainer
{
    /// <summary>
    /// Order matters: when two services manage the same root, the one registered first wins.
    /// Duplicate registrations are not rejected.
    /// </summary>
    private readonly List<IDCServices> _repoServices;

    public RepoServiceContainer()
    {
        _repoServices = new List<IDCServices>();
    }
    void IRepoServiceContainer.RegisterRepoService(IDCServices repoService)
    {
        _repoServices.Add(repoService);        
    }

    public void RegisterRepoService(IDCServices repoService)
    {
        _repoServices.Add(repoService);            
    }
    IDCServices IRepoServiceContainer.GetRepoService(ResourcePath resourcePath)
    {
        return GetRepoService(resourcePath);
    }
    public IDCServices GetRepoService(ResourcePath resourcePath)
    {
        // For example, a root of "Docs" is matched as "docs".
        var root = resourcePath.GetRoot().Value.ToLowerInvariant();
        foreach (var repoService in _repoServices)
        {
            if (repoService.ManagedPaths.Contains(root))
                return repoService;
        }
        // Reached when no service claims the root, including when nothing is registered.
        throw new ObrorenException(HttpStatusCode.NotFound, $"Not Found {root}");
    }

    IEnumerable<string> IRepoServiceContainer.ExistingRepos()
    {
        // Paths that appear in more than one service are kept, so the result can contain
        // duplicates.
        var result = new List<string>();
        foreach (var repoService in _repoServices)
        {
            foreach (var managedPath in repoService.ManagedPaths)
            {
                result.Add(managedPath.ToLowerInvariant());
            }
        }

        return result;
    }
}
