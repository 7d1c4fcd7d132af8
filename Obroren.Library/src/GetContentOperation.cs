/*
 * Returns an entry's content, whole or as a byte range and optionally at a given version, either
 * as a byte array or written into a caller's stream. Both forms parse the same query parameters
 * into GetParams, parse a non-empty version label, and run the shared checks in CommonGetAsync
 * before any content is read. Those checks run in order: repository feature support, existence,
 * roots readable by everyone, and finally the ReadContent privilege.
 */
using System.Net;
using Obroren.Base;
using Obroren.Base.Extensions;
using Obroren.Base.Properties;
using Obroren.Common;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using Constants = Obroren.Base.Constants;

namespace Obroren.Library.DataLayer.Operations;
/// <summary>
/// Values are looked up by exact key with the dictionary's own comparer. A missing key or an
/// unparsable number leaves StartByte or EndByte null, and a missing or null version label becomes
/// empty.
/// </summary>
internal class GetParams
{
    public string VersionLabel { get; }
    public long? StartByte { get; }
    public long? EndByte { get; }

    public GetParams(Dictionary<string,string> getParams)
    {
        VersionLabel = getParams.ContainsKey("VersionLabel") ? (getParams["VersionLabel"] ?? string.Empty) : string.Empty;
        if (getParams.ContainsKey("StartByte") 
            && long.TryParse(getParams["StartByte"], out var startByte))
        {
            StartByte = startByte;
        }

        if (getParams.ContainsKey("EndByte") 
            && long.TryParse(getParams["EndByte"], out var endByte))
        {
            EndByte = endByte;
        } 
    }
}

public sealed class GetContentOperation : ResourceOperation, IGetContentOperation
{
    private readonly IAuthorizationService authorizationService;
    private readonly IResourceExistsOperation resourceExistsOperation;
    private readonly IReadAccessControlList readAccessControlList;

    public GetContentOperation(
        ILogger logger, 
        IStorageService storage, 
        IAuthorizationService authorizationService, 
        IResourceExistsOperation resourceExistsOperation, 
        IReadAccessControlList readAccessControlList) : base(logger, storage)
    {
        this.authorizationService = authorizationService;
        this.resourceExistsOperation = resourceExistsOperation;
        this.readAccessControlList = readAccessControlList;
    }


    async Task<byte[]> IGetContentOperation.GetContentAsync(IUserInfo currentUser, EntryPath entryPath, Dictionary<string, string> getParams)
    {
        if (entryPath is null)
        {
            throw new ArgumentNullException(nameof(entryPath));
        }

        var getParamsObj = new GetParams(getParams ?? new Dictionary<string, string>());

        // An empty label means no version, which is passed on to storage as null.
        var versionNumber = !string.IsNullOrEmpty(getParamsObj.VersionLabel) 
            ? VersionNumber.Parse(getParamsObj.VersionLabel) 
            : (VersionNumber?)(null);

        // Checks run before reading, so a failing check means no content is read.
        await CommonGetAsync(currentUser, entryPath, versionNumber);

        return await this.Storage.ReadResourceContentAsync(entryPath, versionNumber, startByte: getParamsObj.StartByte, endByte: getParamsObj.EndByte);
    }
    
    async Task IGetContentOperation.GetContentAsync(IUserInfo currentUser, EntryPath entryPath, Dictionary<string, string> getParams, Stream streamToWrite)
    {
        var getParamsObj = new GetParams(getParams ?? new Dictionary<string, string>());

        var versionNumber = !string.IsNullOrEmpty(getParamsObj.VersionLabel) 
            ? VersionNumber.Parse(getParamsObj.VersionLabel) 
            : (VersionNumber?)null;

        await CommonGetAsync(currentUser, entryPath, versionNumber);

        await this.Storage.ReadResourceContentAsync(entryPath, versionNumber, startByte: getParamsObj.StartByte, endByte: getParamsObj.EndByte, streamToWrite);
        
    }
    
    private async Task CommonGetAsync(IUserInfo currentUser, EntryPath entryPath, VersionNumber? versionNumber)
    {
        // check repository feature 
        // check feature support
        if (!Storage.IsRepositorySupport(entryPath.GetRoot(), RepositoryFeature.ReadContent) )
        {
            throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.ResourceTypeHasNoContent, Resources.ResourceTypeHasNoContent);
        }

        // Existence is checked before rights, so a caller without read rights gets NotFound for a
        // missing entry and Forbidden only for an existing one.
        if (!await resourceExistsOperation.RunAsync(currentUser, entryPath))
        {
            throw new ObrorenException(HttpStatusCode.NotFound, Resources.DocumentNotFound);
        }

        // Entries under roots listed in ReadGrantedPaths skip the privilege check entirely.
        if (entryPath.GetRoot().IsRootPath(Constants.ReadGrantedPaths))
        {
            return;
        }
        
        if (!await authorizationService.HasRightAsync(currentUser, entryPath, GetOwnerAsync, readAccessControlList.ReadResourceAclAsync, Privileges.ReadContent))
        {
            // A guest gets Unauthorized with an error code, while a signed-in user gets Forbidden
            // without one.
            if (currentUser.IsGuest())
            {
                throw new ObrorenException(HttpStatusCode.Unauthorized, AppErrorCode.AccessForbiddenForReadOnSource, Resources.AccessForbiddenForReadOnSource);
            }

            throw new ObrorenException(HttpStatusCode.Forbidden, Resources.AccessForbiddenForReadOnSource);
        }
    }

}
