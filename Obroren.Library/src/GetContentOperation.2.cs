/*
 * Reads a document's bytes, whole or as a byte range and optionally of a given version, and either
 * returns them as an array or writes them to a caller's stream. Both entry points parse the
 * request parameters into GetParams and turn a non-empty VersionLabel into a VersionNumber. Both
 * then run the same checks before reading: repository support, existence, then the read right
 * unless the root is in ReadGrantedPaths.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Library.DataLayer.Functions;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using static Obroren.Base.Constants;

namespace Obroren.Library.DataLayer.Operations;

public sealed class GetContentOperation: ResourceOperation, IGetContentOperation
{
    private readonly IAuthorizationService authorizationService;
    private readonly IResourceExistsOperation resourceExistsOperation;
    private readonly IReadAccessControlList readAccessControlList;

    public GetContentOperation(
        ILogger logger
        , IStorageService storage
        , IAuthorizationService authorizationService
        , IResourceExistsOperation resourceExistsOperation
        , IReadAccessControlList readAccessControlList
    )
        : base(logger, storage)
    {
        this.authorizationService = authorizationService;
        this.resourceExistsOperation = resourceExistsOperation;
        this.readAccessControlList = readAccessControlList;
    }

    async Task<byte[]> IGetContentOperation.GetContentAsync(
        IUserInfo currentUser
        , EntryPath entryPath
        , Dictionary<string, string> getParams
    )
    {
        // Only the array-returning overload rejects a null path up front.
        if (entryPath == null)
            throw new ArgumentNullException(nameof(entryPath));

        // A null parameter dictionary is treated as empty, so no version and no range are
        // requested.
        var options = new GetParams(getParams ?? new Dictionary<string, string>());
        // An empty or missing label leaves versionNumber null, and that null is passed through to
        // storage as is.
        var versionNumber = !string.IsNullOrEmpty(options.VersionLabel)
            ? VersionNumber.Parse(options.VersionLabel)
            : (VersionNumber?) null;

        await CommonGetAsync(currentUser, entryPath, versionNumber);

        // Start and end bytes stay null when absent or unparseable; how a null bound is read is
        // left to the storage service.
        return await Storage.ReadResourceContentAsync(
            entryPath
            , versionNumber
            , options.StartByte
            , options.EndByte
        );
    }

    async Task IGetContentOperation.GetContentAsync(
        IUserInfo currentUser
        , EntryPath entryPath
        , Dictionary<string, string> getParams
        , System.IO.Stream streamToWrite
    )
    {
        var options = new GetParams(getParams ?? new Dictionary<string, string>());
        var versionNumber = !string.IsNullOrEmpty(options.VersionLabel)
            ? VersionNumber.Parse(options.VersionLabel)
            : (VersionNumber?) null;

        await CommonGetAsync(currentUser, entryPath, versionNumber);

        // Same version and range rules as the array overload, but the content is written into
        // streamToWrite instead of being returned.
        await Storage.ReadResourceContentAsync(
            entryPath
            , versionNumber
            , options.StartByte
            , options.EndByte
            , streamToWrite
        );
    }

    private async Task CommonGetAsync(IUserInfo currentUser, EntryPath entryPath, VersionNumber? versionNumber)
    {
        if (!Storage.IsRepositorySupport(
                entryPath.GetRoot()
                , RepositoryFeature.ReadDocument
            ))
        {
            throw new ObrorenException(
                HttpStatusCode.PreconditionFailed
                , AppErrorCode.ResourceTypeNotSupported
                , Base.Properties.Resources.ResourceTypeHasNoContent
            );
        }

        // Existence is checked before authorization, so a missing document yields 404 even for a
        // caller without read rights.
        if (!await resourceExistsOperation.RunAsync(currentUser, entryPath))
            throw new ObrorenException(
                HttpStatusCode.NotFound
                , Base.Properties.Resources.DocumentNotFound
            );

        // Documents under a root listed in ReadGrantedPaths skip the ACL check once support and
        // existence have passed.
        if (entryPath.GetRoot().IsRootPath(ReadGrantedPaths))
            return;

        if (
            !await authorizationService.HasRightAsync(
                currentUser
                , entryPath
                , GetOwnerAsync
                , readAccessControlList.ReadResourceAclAsync
                , UserAction.ReadContent)
            )
        {
            // Guests get 401 with SystemUnauthorized; any other user gets 403.
            if (currentUser.IsGuest())
                throw new ObrorenException(
                    HttpStatusCode.Unauthorized
                    , AppErrorCode.SystemUnauthorized
                    , Base.Properties.Resources.AccessForbiddenForReadOnSource
                );
            throw new ObrorenException(
                HttpStatusCode.Forbidden
                , Base.Properties.Resources.AccessForbiddenForReadOnSource
            );
        }
    }
}

/// <summary>
/// Typed view of the request's string parameters, looked up by the keys VersionLabel, StartByte and
/// EndByte.
/// </summary>
internal class GetParams
{
    public string VersionLabel { get; }
    public long? StartByte { get; }
    public long? EndByte { get; }

    public GetParams(Dictionary<string, string> getParams)
    {
        // A present key with a null value also becomes the empty string, so VersionLabel is never
        // null.
        VersionLabel = getParams.ContainsKey("VersionLabel") ? getParams["VersionLabel"] ?? string.Empty : string.Empty;

        // Non-numeric or overflowing values fail TryParse and are dropped, e.g. StartByte "abc"
        // leaves StartByte null instead of throwing.
        if (getParams.ContainsKey("StartByte") && long.TryParse(getParams["StartByte"], out var startByte))
            StartByte = startByte;

        if (getParams.ContainsKey("EndByte") && long.TryParse(getParams["EndByte"], out var endByte))
            EndByte = endByte;
    }
}
