/*
 * Keeps rendered previews as files under a "previews" folder in the cache location, with one
 * subfolder per preview file type and each file named from the entry's guid and version. The
 * constructor makes sure the root folder exists, so IsExists can list it. Writes create the type
 * subfolder on demand. IsExists scans every subfolder and reports which types hold a file for a
 * given guid and version.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Types;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;

namespace Obroren.Library.PreviewRendererService
{
    public class PreviewCacheStorage : IPreviewCacheStorage
    {
        private readonly string _previewCacheStoragePath;

        public PreviewCacheStorage(IStartupSettings startupSettings)
        {
            // For example, a cache location of "/cache" on Unix gives "/cache/previews/", with the
            // trailing separator kept.
            _previewCacheStoragePath = startupSettings.CacheLocation + Path.DirectorySeparatorChar + "previews" +
                                        Path.DirectorySeparatorChar;
            // Either branch leaves the root folder in place, and an existing folder is left as it
            // is.
            if (Directory.Exists(_previewCacheStoragePath))
            {
                _ = new DirectoryInfo(_previewCacheStoragePath);
            }
            else
            {
                _ = Directory.CreateDirectory(_previewCacheStoragePath);
            }
        }

        /// <summary>
        /// For type "png" this yields &lt;root&gt;/png/&lt;guid&gt;-&lt;version text&gt;. With
        /// createLocation false nothing is touched on disk, so lookups create no folders.
        /// </summary>
        private string GetFileSystemLocation(string previewFileType, Guid guid, VersionNumber versionNumber, bool createLocation)
        {
            var path = Path.Combine(_previewCacheStoragePath, previewFileType);
            if (createLocation && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        
            return Path.Combine(path , guid.ToString() + "-" + versionNumber.ToString());
            }

        /// <summary>
        /// Each subfolder name is taken as a preview file type; the list is empty when no subfolder
        /// holds the file.
        /// </summary>
        List<string> IPreviewCacheStorage.IsExists (Guid guid, VersionNumber versionNumber)
        {
            
            var dirList = Directory.GetDirectories(_previewCacheStoragePath);
            var fileTypes = new List<string>();
            foreach (var dir in dirList)
            {
                var fileType = Path.GetFileName(dir);  
                if (File.Exists(GetFileSystemLocation(fileType, guid, versionNumber, false)))
                {
                    fileTypes.Add(fileType);
                }
            }
            return fileTypes;  
        }

        Task IPreviewCacheStorage.WriteAsync(Guid guid, VersionNumber versionNumber, string previewFileType, string tempFileLocation)
        {
            var path = GetFileSystemLocation(previewFileType, guid, versionNumber, true);
            // Passing true replaces an earlier preview with the same type, guid and version.
            File.Copy(tempFileLocation, path, true);
            return Task.CompletedTask;
        }

        async Task IPreviewCacheStorage.WriteAsync(Guid guid, VersionNumber versionNumber, string previewFileType,
            byte[] content)
        {
            await File.WriteAllBytesAsync(GetFileSystemLocation(previewFileType, guid, versionNumber, true), content);

        }

        async Task<byte[]> IPreviewCacheStorage.ReadAsync(Guid guid, VersionNumber versionNumber, string previewFileType)
        {
            // Passing true creates the type folder if it is missing. A missing file still makes
            // ReadAllBytesAsync throw to the caller.
            var res = await File.ReadAllBytesAsync(GetFileSystemLocation(previewFileType, guid, versionNumber, true));
            return res;
        }

    }
}
