/*
 * Rejects a request to enable version control with 412 Precondition Failed when the repository
 * root lacks the AllowVersionControl feature; when the feature is present it completes at once and
 * changes nothing in storage.
 */
using Obroren.Base;
using Obroren.Common;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using System.Net;
using System.Threading.Tasks;

using Resources = Obroren.Base.Properties.Resources;
namespace Obroren.Library.DataLayer.Operations;

public sealed class EnableVersionControlOperation : ResourceOperation, IEnableVersionControlOperation
{
    public EnableVersionControlOperation(ILogger logger, IStorageService storage)
       : base(logger, storage)
    {
    }

    Task IEnableVersionControlOperation.RunAsync(IUserInfo currentUser, EntryPath entryPath)
    {
        // Support is judged by the root of the entry path, so every entry under one root gets the
        // same answer.
        if (!Storage.IsRepositorySupport(entryPath.GetRoot(), RepositoryFeature.AllowVersionControl))
            throw new ObrorenException(HttpStatusCode.PreconditionFailed,
                   AppErrorCode.AppCondition_NotSupported,
                   Resources.VersionControlNotSupportedOnThisResourceType);

        return Task.CompletedTask;
    }
}
