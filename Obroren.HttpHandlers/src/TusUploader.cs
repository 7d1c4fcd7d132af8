/*
 * Receives one PATCH chunk of a tus resumable upload and appends it to a temporary file named
 * after the lock token inside tempLocation. TusPatchAsync validates the tus headers, the content
 * type and the body length, then checks that the file's current size matches Upload-Offset. It
 * appends the bytes and answers 201 with the file's location once the file reaches Upload-Length,
 * or 204 with the new offset otherwise. Its 409, 201 and 204 replies carry Tus-Resumable and an
 * Upload-Expires taken from the lock's expiry.
 */
using Obroren.WebDAV.Abstractions;
using Obroren.WebDAV.Base;
using System.Net;
using Obroren.HelperLibrary;
using Microsoft.AspNetCore.Http;

namespace Obroren.HttpHandlers;

public static class TusUploader
{
    /// <summary>
    /// lockInfo ties the upload to one file: its Locktoken names the temporary file and its
    /// LockeduntilUTC becomes Upload-Expires.
    /// </summary>
    public static async Task<IFuncResponse> TusPatchAsync(HttpContext context, string tempLocation, IDavLockInfo lockInfo)
    {
        if(!context.Request.Headers.ContainsKey("Tus-Resumable"))
        {
            return new FuncResponse(HttpStatusCode.BadRequest, "only tus protocol has been supported.", "", "");
        }

        // The content type must equal this string exactly, so a value carrying parameters, such as
        // a charset, gets 400.
        if(context.Request.ContentType!="application/offset+octet-stream")
        {
            return new FuncResponse(HttpStatusCode.BadRequest,
                                    "in tus protocol content type must be application/offset+octet-stream", "", "");
        }

        if(!context.Request.Headers.ContainsKey("Upload-Offset"))
        {
            return new FuncResponse(HttpStatusCode.BadRequest,
                                    "in tus protocol Upload-Offset header required", "", "");
        }

        if(!context.Request.ContentLength.HasValue)
        {
            return new FuncResponse(HttpStatusCode.BadRequest,
                                    "in tus protocol content length required", "", "");
        }

        // These two headers are built before the offset checks so that the 409, 201 and 204
        // replies below include them.
        var headers = new Dictionary<string, string>
                      {
                                   {"Tus-Resumable", "1.0.0"},
                                   {
                                                   "Upload-Expires",
                                                   lockInfo.LockeduntilUTC.ToString("r",
                                                                                    System.Globalization.CultureInfo.
                                                                                            InvariantCulture)
                                   }
                      }
        ;

        var contentLenght = context.Request.ContentLength.GetValueOrDefault(); 
        long uploadOffset;

        if(!long.TryParse(context.Request.Headers["Upload-Offset"].FirstOrDefault(), out uploadOffset))
        {
            return new FuncResponse(HttpStatusCode.BadRequest,
                                    "in tus protocol Upload-Offset must be non negative integer value", "", "");
        }

        byte[] bytes;
        // The whole body is buffered in memory so its actual length can be compared with
        // Content-Length before anything is written to disk.
        using(var requestBody = new MemoryStream(4096))
        {
            await context.Request.Body.CopyToAsync(requestBody);
            bytes = requestBody.ToArray();
        }
        if(bytes.Length!=contentLenght)
        {
            return new FuncResponse(HttpStatusCode.BadRequest,
                                    "in tus protocol Upload-leght is different than content length header.", "", "");
        }

        if(!long.TryParse(context.Request.Headers["Upload-Length"].FirstOrDefault(), out var uploadLength))
        {
            return new FuncResponse(HttpStatusCode.BadRequest,
                                    "in tus protocol Upload-Length must be non negative integer value", "", "");
        }

        var filename = StringOperations.SetEnding(tempLocation, Path.DirectorySeparatorChar) + lockInfo.Locktoken;

        var fileInfo = new FileInfo(filename);
        // For a nonzero offset, or when the file exists, the file must hold exactly that many bytes.
        // Otherwise the answer is 409 with the offset to resume from, 0 when no file exists yet.
        // Offset 0 with no file yet skips the check and appends.
        if(uploadOffset>0 || fileInfo.Exists)
        {
            if(!fileInfo.Exists)
            {
                headers.Add("Upload-Offset", "0");
                return new FuncResponse(HttpStatusCode.Conflict, "Invalid Upload-Offset", "", "", headers);
            }

            if(fileInfo.Length!=uploadOffset)
            {
                headers.Add("Upload-Offset", fileInfo.Length.ToString());
                return new FuncResponse(HttpStatusCode.Conflict, "Invalid Upload-Offset", "", "", headers);
            }
        }

        // E.g. with Upload-Length 1000, a 600-byte file that receives a 400-byte chunk reaches
        // 1000 and gets 201 with TempFileLocation. A 300-byte chunk instead leaves 900 bytes and
        // gets 204 with Upload-Offset 900.
        AppendAllBytes(filename, bytes);
        // Refresh is needed because FileInfo caches Length from its earlier read, and the append
        // has changed the file since.
        fileInfo.Refresh();
        if(fileInfo.Length>=uploadLength)
        {
            headers.Add("TempFileLocation", filename);
            return new FuncResponse(HttpStatusCode.Created, "Created", string.Empty, "", headers);
        }

        headers.Add("Upload-Offset", fileInfo.Length.ToString());
        return new FuncResponse(HttpStatusCode.NoContent, "No Content", string.Empty, "", headers);
    }

    /// <summary>
    /// Opens the file in Append mode, which creates it when absent, and writes the whole array at
    /// its end. The stream is disposed after each call.
    /// </summary>
    public static void AppendAllBytes(string path, byte[] bytes)
    {
        using(var stream = new FileStream(path, FileMode.Append))
        {
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
