/*
 * Handles a PATCH request as one chunk of a resumable upload into a file that already exists.
 * RunAsync checks the path, then makes sure the caller has a lock on the file with enough time
 * left: it takes a new lock or refreshes a short one before handing off to TusJob. TusJob passes
 * the chunk to TusUploader and, when the uploader answers 201 Created, stores the assembled file
 * at the target through the inherited StoreResourceAsync and removes the temp file.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Obroren.WebDAV.Abstractions;
using Obroren.WebDAV.Base;
using Obroren.WebDAV.Base.Properties;
using Obroren.WebDAV.ResponseWriters;
using Microsoft.AspNetCore.Http;

namespace Obroren.HttpHandlers
{
    public class PatchHandler : UploadBase, IDavHandler
    {
        private readonly IDAVImplementor implementor;


        public string HttpMethod => "PATCH";


        public PatchHandler(IDAVImplementor implementor)
            : base(implementor)
        {
            this.implementor = implementor;
        }

        public async Task<IFuncResponse> RunAsync(HttpContext context, CancellationToken cancellationToken)
        {
            try
            {
                var acceptType = WebDavHelper.GetAcceptType(context);
                var requestPath = DavResourcePath.Create(WebDavHelper.GetRelativePath(context));

                // A path ending in a separator names a collection, and a chunk can only be written
                // into a file, so it is refused before any lookup.
                if (requestPath.IsCollectionPath)
                {
                    return new FuncResponse(HttpStatusCode.BadRequest, Resources.ResourceNameCannotbeEmpty, string.Empty);
                }

                var existsResult = await this.implementor.ResourceExistsAsync(requestPath);

                if (existsResult == ExistResult.None)
                {
                    return new FuncResponse(HttpStatusCode.NotFound);
                }
                else if (!requestPath.IsCollectionPath && existsResult == ExistResult.Container)
                {
                    return new FuncResponse(HttpStatusCode.Conflict, "A collection exists on this path");
                }

                ClaimsPrincipal principal = context.User;
                DavEntryPath dest = new DavEntryPath(requestPath.Value);


                IDavLockInfo lockInfo = await implementor.GetLockInfoAsync(principal, dest);

                // Locks are taken for 900 seconds, and an existing lock with under 600 seconds
                // left is refreshed back to 900 before the chunk is written. A lock at 450 seconds
                // is renewed; one at 700 is used as it is.
                int DEFAULT_TIME_OUT = 900;
                int DEFAULT_TIME_OUT_TRIGGER = 600;
                if (lockInfo == null)
                {
                    // The new lock covers only the resource itself. Its details are read back
                    // afterwards because TusJob needs them, and without a readable lock the chunk
                    // is refused with 409.
                    await implementor.LockResourceAsync(principal, dest, DEFAULT_TIME_OUT, DepthType.ResourceOnly, cancellationToken);

                    IDavLockInfo newLockInfo = await implementor.GetLockInfoAsync(principal, dest);
                    if (newLockInfo == null)
                    {
                        return new FuncResponse(HttpStatusCode.Conflict, "cannot retrieve lock info");
                    }
                    return await TusJob(context, principal, dest, newLockInfo);
                }
                else
                {
                    if (lockInfo.TimeOutInSecond() < DEFAULT_TIME_OUT_TRIGGER)
                    {
                        // The refresh is made with the existing lock token, and the lock is read
                        // again so TusJob receives its renewed state.
                        await implementor.RefreshLockAsync(principal, dest, DEFAULT_TIME_OUT, lockInfo.Locktoken);
                        IDavLockInfo newLockInfo = await implementor.GetLockInfoAsync(principal, dest);
                        if (newLockInfo == null)
                        {
                            return new FuncResponse(HttpStatusCode.Conflict, "cannot retrieve lock info");
                        }
                        return await TusJob(context, principal, dest, newLockInfo);
                    }
                    else
                    {
                        return await TusJob(context, principal, dest, lockInfo);
                    }
                }
            }
            catch (Exception e)
            {
                return FuncResponse.FromException(e);
            }
        }

        private async Task<IFuncResponse> TusJob(HttpContext context, ClaimsPrincipal principal, IDavEntryPath dest, IDavLockInfo lockInfo)
        {
            string tempFilePath = implementor.GetTempFileLocation();
            IFuncResponse funcResponse = await TusUploader.TusPatchAsync(context, tempFilePath, lockInfo);
            if (funcResponse.HttpStatusCode == HttpStatusCode.Created)
            {
                IFuncResponse resp = null;
                string description = WebDavHelper.GetDescription(context);
                string versionComment = WebDavHelper.GetComment(context);
                // The assembled file's path comes from the uploader's TempFileLocation response
                // header, not from tempFilePath, which is only handed to the uploader.
                var tmpPath = funcResponse.Headers["TempFileLocation"];
                resp = await StoreResourceAsync(context, principal, dest, tmpPath, true, description, versionComment);
                try
                {
                    // Deleting the temp file is best effort: an IOException is swallowed so that
                    // the store result is still returned.
                    File.Delete(tmpPath);
                }
                catch (IOException)
                {
                }

                return resp;

            }
            // Any status other than 201 from the uploader goes back to the client unchanged, and
            // nothing is stored.
            return funcResponse;


        }
    }
}
