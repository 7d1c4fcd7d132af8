/*
 * Returns the bytes of one stored setting to administrators, either as an array or written to a
 * caller-supplied stream. Both overloads check the role first, then read an optional version label
 * from the request parameters, and then ask storage for the content. The array overload compresses
 * after reading through the private Compress helper. The stream overload wraps the target stream
 * in a GZip stream when compression is asked for.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Base.Properties;
using Obroren.Common;
using Obroren.Storage.Abstractions;

namespace Obroren.SettingStoreService
{
    /// <summary>
    /// Summary description for GetContentOperation
    /// </summary>
    internal class GetContentOperation : IGetContentOperation
    {
        private readonly IStorageService storage;
        /// <summary>
        /// Size of the buffer placed in front of the GZip stream in Compress, so small writes are
        /// batched before compression.
        /// </summary>
        private static int BUFFER_SIZE = 65536;
        private readonly ISecurity _securityService;

        public GetContentOperation(IStorageService storage, ISecurity securityService)
        {
            this.storage = storage;
            _securityService = securityService;
        }

        public byte[] GetContent(UserInfo currentUser, EntryPath entryPath, Dictionary<string, string> getParams)
        {
            // The role check comes before any parameter parsing or storage access, so a
            // non-administrator gets Forbidden even when the request also carries a malformed
            // version label.
            if (_securityService.HasAdministrativeRole(currentUser) == false)
                throw new ObrorenException(HttpStatusCode.Forbidden, Resources.AccessForbiddenForReadOnSource);

            // A version is parsed only when the key is present and its value is not blank. A
            // missing key, "" or "  " all yield null, which is passed to storage unchanged. A
            // non-blank value that VersionNumber.Parse rejects fails here, before storage is read.
            var version = getParams.ContainsKey("VersionLabel") && !string.IsNullOrWhiteSpace(getParams["VersionLabel"])
                ? VersionNumber.Parse(getParams["VersionLabel"])
                : (VersionNumber?)null;

            var fileContent = storage.ReadResourceContent(entryPath, version);

            // Only the presence of the key matters; its value is ignored, so "GZipped" mapped to
            // "false" still compresses.
            if (getParams.ContainsKey("GZipped"))
            {
                return Compress(fileContent);
            }
            else
            {
                return fileContent;
            }
        }

        public void GetContent(UserInfo currentUser, EntryPath entryPath, Dictionary<string, string> getParams, Stream streamToWrite)
        {
            if (_securityService.HasAdministrativeRole(currentUser) == false)
                throw new ObrorenException(HttpStatusCode.Forbidden, Resources.AccessForbiddenForReadOnSource);

            var version = getParams.ContainsKey("VersionLabel") && !string.IsNullOrWhiteSpace(getParams["VersionLabel"])
                ? VersionNumber.Parse(getParams["VersionLabel"])
                : (VersionNumber?)null;

            // The compressed path first collects the whole content in memory and only then pipes
            // it through GZip into the caller's stream.
            if (getParams.ContainsKey("GZipped"))
            {
                using (var ms = new MemoryStream())
                {
                    storage.ReadResourceContent(entryPath, version, ms);
                    // Writing into the memory stream leaves its position past the last byte, so it
                    // is rewound here to make CopyTo start from the first byte written.
                    ms.Position = 0;
                    // Disposing the GZip stream at the end of this block flushes the remaining
                    // compressed data and writes the GZip footer into streamToWrite.
                    using (var zipstream = new System.IO.Compression.GZipStream(streamToWrite, System.IO.Compression.CompressionMode.Compress))
                    {
                        ms.CopyTo(zipstream);
                    }
                }
            }
            else
            {
                storage.ReadResourceContent(entryPath, version, streamToWrite);
            }
        }

        /// <summary>
        /// Disposal order matters here: the inner using disposes the BufferedStream, which flushes
        /// into the GZipStream and disposes it, completing the GZip data. Only after that does
        /// ToArray read the finished bytes. MemoryStream.ToArray still works after the stream has
        /// been closed.
        /// </summary>
        private static byte[] Compress(byte[] inputData)
        {
            if (inputData == null)
                throw new ArgumentNullException("inputData", "inputData must be non-null");

            using (var compressIntoMs = new MemoryStream())
            {
                using (var gzs = new BufferedStream(new System.IO.Compression.GZipStream(compressIntoMs, System.IO.Compression.CompressionMode.Compress), BUFFER_SIZE))
                {
                    gzs.Write(inputData, 0, inputData.Length);
                }

                return compressIntoMs.ToArray();
            }
        }
        
    }
}
