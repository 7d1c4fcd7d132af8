using Obroren.Types;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obroren.Base
{
    /// <summary>
    /// Rendered previews of one document version, keyed by document id, version and preview type.
    /// </summary>
    public interface IPreviewCacheStorage
    {
        /// <summary>
        /// The preview types cached for the version; empty when none.
        /// </summary>
        List<string> IsExists(Guid guid, VersionNumber versionNumber);
        Task WriteAsync(Guid guid, VersionNumber versionNumber, string previewFileType, string tempFileLocation);
        Task WriteAsync(Guid guid, VersionNumber versionNumber, string previewFileType, byte[] content);
        Task<byte[]> ReadAsync(Guid guid, VersionNumber versionNumber, string previewFileType);
    }
}
