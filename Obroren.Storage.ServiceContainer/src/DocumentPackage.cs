/*
 * Copies a document entry, including its versions, metadata, access entries and descriptive
 * properties, out of one storage and into another. ExportAsync reads the version list first, then
 * writes each selected version's bytes to its own file under the temp location and gathers the
 * remaining data into a DocumentPackage. ImportAsync replays that package against a target path.
 * It creates the file from the first version, publishes each later version in key order, and then
 * applies meta and properties. Both methods turn non-Obroren failures into status 500 errors.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Common;
using Obroren.HelperLibrary;
using Obroren.Storage.Abstractions;
using Obroren.Types;

namespace Obroren.Storage.ServiceContainer
{
  public class DocumentPackage
  {
    public EntryPath RelativePath
    {
      get;
      set;
    }

    /// <summary>
    /// Keyed by version number. After export this holds every version when versions are included,
    /// otherwise only the one with the greatest key.
    /// </summary>
    public SortedList<VersionNumber, IVersionInfo> Versions
    {
      get;
      set;
    }

    /// <summary>
    /// Has the same keys as Versions. Each value is the path of a temp file holding that version's
    /// content, and ImportAsync replays these files in key order.
    /// </summary>
    public SortedList<VersionNumber, string> VersionTempFiles
    {
      get;
      set;
    }

    /// <summary>
    /// The outer key is the meta name passed to SetMetaAsync and the inner dictionary is that
    /// meta's value. It is empty when metas are excluded from the copy.
    /// </summary>
    public Dictionary<string, Dictionary<string, object>> AllMeta
    {
      get;
      set;
    }

    /// <summary>
    /// ACL values with blank entries removed. An empty list means no ACL is written on import.
    /// </summary>
    public List<string> AccessList
    {
      get;
      set;
    }

    public string Desc
    {
      get;
      set;
    }

    public string Owner
    {
      get;
      set;
    }

    public string Title
    {
      get;
      set;
    }

    public DocumentPackage(EntryPath relativePath, SortedList<VersionNumber, IVersionInfo> versions, SortedList<VersionNumber, string> versionTempFiles, Dictionary<string, Dictionary<string, object>> allMeta, List<string> accessList, string desc, string owner, string title)
    {
      RelativePath = relativePath;
      Versions = versions;
      VersionTempFiles = versionTempFiles;
      AllMeta = allMeta;
      AccessList = accessList;
      Desc = desc;
      Owner = owner;
      Title = title;
    }

    /// <summary>
    /// Failures other than ObrorenException are rethrown as ObrorenException with status 500,
    /// keeping only the message.
    /// </summary>
    public static async Task<DocumentPackage> ExportAsync(string tempLocation, IStorageService entryStore, EntryPath entryRelativePath, CopyOptions copyOptions)
    {
      try
      {
        // Versions are read first because the temp files are made only for the versions chosen
        // here.
        SortedList<VersionNumber, IVersionInfo> versions = await GetVersionsOperation(entryStore, entryRelativePath, copyOptions);
        SortedList<VersionNumber, string> versionTempFiles = await GetVersionTempFiles(entryStore, entryRelativePath, versions, tempLocation);
        Dictionary<string, Dictionary<string, object>> metaData;
        if (copyOptions.IncludeMetas)
        {
          metaData = await entryStore.GetAllMetaAsync(entryRelativePath);
        }
        else
        {
          metaData = new Dictionary<string, Dictionary<string, object>>();
        }
        var accessList = copyOptions.IncludeAces ? (await entryStore.GetPropertyValuesAsync(entryRelativePath, PropertyNames.ACL)).Where(value => !string.IsNullOrWhiteSpace(value)).ToList() : new List<string>();
        string desc = await entryStore.GetPropertyValueAsync(entryRelativePath, PropertyNames.Description);
        string owner;
        // A non-empty owner in the copy options replaces the stored owner, so the copy can be
        // handed to a different owner.
        if (string.IsNullOrEmpty(copyOptions.Owner))
        {
          owner = await entryStore.GetPropertyValueAsync(entryRelativePath, PropertyNames.Owner);
        }
        else
        {
          owner = copyOptions.Owner;
        }

        string title = await entryStore.GetPropertyValueAsync(entryRelativePath, PropertyNames.Title);
        // Null properties become empty strings. ImportAsync then skips them, because it only
        // writes values that are not whitespace.
        return new DocumentPackage(entryRelativePath, versions, versionTempFiles, metaData, accessList, desc ?? string.Empty, owner ?? string.Empty, title ?? string.Empty);
      }
      catch (ObrorenException)
      {
        throw;
      }
      catch (System.Exception ex)
      {
        throw new ObrorenException(HttpStatusCode.InternalServerError, ex.Message);
      }
      finally
      {
        System.GC.Collect();
      }
    }

    private static async Task<SortedList<VersionNumber, IVersionInfo>> GetVersionsOperation(IStorageService entryStore, EntryPath entryRelativePath, CopyOptions copyOptions)
    {
      if (copyOptions.IncludeVersions)
      {
        return await entryStore.GetAllVersionsAsync(entryRelativePath);
      }
      else
      {
        // Last() on a SortedList gives the greatest key, so versions 1.0, 1.1 and 2.0 yield only
        // 2.0. An entry with no versions makes Last() throw, and that surfaces as a 500 error.
        var lastVersion = (await entryStore.GetAllVersionsAsync(entryRelativePath)).Last();
        return new SortedList<VersionNumber, IVersionInfo>()
        {
          {
            lastVersion.Key,
            lastVersion.Value
          }
        };
      }
    }

    private static async Task<SortedList<VersionNumber, string>> GetVersionTempFiles(IStorageService entryStore, EntryPath entryRelativePath, SortedList<VersionNumber, IVersionInfo> versions, string tempLocation)
    {
      var versionTempFiles = new SortedList<VersionNumber, string>();
      foreach (var version in versions)
      {
        // A fresh GUID names each file, so every version gets a distinct temp file in
        // tempLocation.
        string tmpVersionFile = StringOperations.SetEnding(tempLocation, Path.DirectorySeparatorChar) + System.Guid.NewGuid().ToString();
        var resourceContent = await entryStore.ReadResourceContentAsync(entryRelativePath, version.Key, null, null);
        System.IO.File.WriteAllBytes(tmpVersionFile, resourceContent);
        versionTempFiles.Add(version.Key, tmpVersionFile);
      }

      return versionTempFiles;
    }

    public static async Task ImportAsync(IStorageService store, DocumentPackage package, EntryPath targetEntryPath)
    {
      try
      {
        // Values[0] is the lowest version in sort order and becomes the new file's first content.
        // An empty package throws here and is reported as a 500 error.
        await store.CreateFileAsync(targetEntryPath, package.VersionTempFiles.Values[0]);
        if (package.VersionTempFiles.Count > 1)
        {
          foreach (var versionTempFile in package.VersionTempFiles.Skip(1))
          {
            // Each later version goes through write, publish and delete of the workspace copy. Its
            // version number, creator, comment and status are taken from the matching Versions
            // entry, which must exist for every temp-file key.
            await store.WriteWorkspaceCopyAsync(targetEntryPath, versionTempFile.Value);
            var versionInfo = package.Versions[versionTempFile.Key];
            await store.PublishWorkspaceCopyAsync(targetEntryPath, versionInfo.VersionNumber, versionInfo.CreatorDisplayName, versionInfo.Comment, versionInfo.VersionStatus, true);
            await store.DeleteWorkspaceCopyAsync(targetEntryPath);
          }
        }

        // Meta and properties are set only after the file exists at targetEntryPath.
        foreach (var metaData in package.AllMeta)
        {
          await store.SetMetaAsync(targetEntryPath, metaData.Key, metaData.Value);
        }

        if (package.AccessList.Count > 0)
        {
          await store.SetPropertyValuesAsync(targetEntryPath, PropertyNames.ACL, package.AccessList);
        }

        if (!string.IsNullOrWhiteSpace(package.Desc))
        {
          await store.SetPropertyValueAsync(targetEntryPath, PropertyNames.Description, package.Desc);
        }

        if (!string.IsNullOrWhiteSpace(package.Owner))
        {
          await store.SetPropertyValueAsync(targetEntryPath, PropertyNames.Owner, package.Owner);
        }

        if (!string.IsNullOrWhiteSpace(package.Title))
        {
          await store.SetPropertyValueAsync(targetEntryPath, PropertyNames.Title, package.Title);
        }
      }
      catch (ObrorenException)
      {
        throw;
      }
      catch (System.Exception ex)
      {
        throw new ObrorenException(HttpStatusCode.InternalServerError, ex.Message);
      }
      finally
      {
        System.GC.Collect();
      }
    }
  }
}
