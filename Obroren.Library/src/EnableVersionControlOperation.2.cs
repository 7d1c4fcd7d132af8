/*
 * Checks only that the repository holding the entry supports version control, throwing 412 with
 * NotSupported if it does not; when it does, the method completes at once without changing
 * anything in storage.
 */
using System.Net;
using Obroren.Base;
using Obroren.Common;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using Properties = Obroren.Base.Properties;

namespace Obroren.Library.DataLayer.Operations;

public sealed class EnableVersionControlOperation : ResourceOperation, IEnableVersionControlOperation
{
    public EnableVersionControlOperation(ILogger logger, IStorageService storage)
        : base(logger, storage)
    {
    }

    Task IEnableVersionControlOperation.RunAsync(IUserInfo currentUser, EntryPath entryPath)
    {
        // The feature is checked on the path's root, so every entry under one repository gets the
        // same answer.
        if (!Storage.IsRepositorySupport(entryPath.GetRoot(), RepositoryFeature.VersionControl))
        {
            var errorMessage = Properties.Resources.VersionControlNotSupportedOnThisResourceType;
            throw new ObrorenException(HttpStatusCode.PreconditionFailed, 
                AppErrorCode.NotSupported, errorMessage);
        }

        return Task.CompletedTask;
    }
}
