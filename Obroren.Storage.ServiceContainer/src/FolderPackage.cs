/*
 * Copies a folder's metadata, access entries and descriptive properties between storages; folder
 * contents are not part of this package. ExportAsync reads the source collection into a
 * FolderPackage, applying the same include and owner options used for documents. ImportAsync
 * creates the target collection unless it is the root, then writes meta, ACL and non-blank
 * properties onto it. Failures other than ObrorenException become status 500 errors.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Common;
using Obroren.Storage.Abstractions;
using Obroren.Types;

namespace Obroren.Storage.ServiceContainer
{
  public class FolderPackage
  {
    public ContainerPath RelativePath
    {
      get;
      set;
    }

    /// <summary>
    /// Maps each meta name to its value dictionary. It is empty when the copy options exclude
    /// metas.
    /// </summary>
    public Dictionary<string, Dictionary<string, object>> AllMeta
    {
      get;
      set;
    }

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

    public FolderPackage(ContainerPath relativePath, Dictionary<string, Dictionary<string, object>> allMeta, List<string> accessList, string desc, string owner, string title)
    {
      RelativePath = relativePath;
      AllMeta = allMeta;
      AccessList = accessList;
      Desc = desc;
      Owner = owner;
      Title = title;
    }

    /// <summary>
    /// Non-Obroren failures are rethrown as ObrorenException with status 500.
    /// </summary>
    public static async Task<FolderPackage> ExportAsync(IStorageService entryStore, ContainerPath containerRelativePath, CopyOptions copyOptions)
    {
      try
      {
        Dictionary<string, Dictionary<string, object>> metaData;
        if (copyOptions.IncludeMetas)
        {
          metaData = await entryStore.GetAllMetaAsync(containerRelativePath);
        }
        else
        {
          metaData = new Dictionary<string, Dictionary<string, object>>();
        }
        // Blank ACL values are dropped, and the list stays empty when access entries are excluded.
        var accessList = copyOptions.IncludeAces ? (await entryStore.GetPropertyValuesAsync(containerRelativePath, PropertyNames.ACL)).Where(value => !string.IsNullOrWhiteSpace(value)).ToList() : new List<string>();
        string desc = await entryStore.GetPropertyValueAsync(containerRelativePath, PropertyNames.Description);
        string owner;
        // An owner supplied in the copy options wins over the folder's stored owner.
        if (string.IsNullOrEmpty(copyOptions.Owner))
        {
          owner = await entryStore.GetPropertyValueAsync(containerRelativePath, PropertyNames.Owner);
        }
        else
        {
          owner = copyOptions.Owner;
        }

        string title = await entryStore.GetPropertyValueAsync(containerRelativePath, PropertyNames.Title);
        // Null properties are stored as empty strings, so ImportAsync will not write them to the
        // target.
        return new FolderPackage(containerRelativePath, metaData, accessList, desc ?? string.Empty, owner ?? string.Empty, title ?? string.Empty);
      }
      catch (ObrorenException)
      {
        throw;
      }
      catch (System.Exception ex)
      {
        throw new ObrorenException(HttpStatusCode.InternalServerError, ex.Message);
      }
    }

    public static async Task ImportAsync(IStorageService store, FolderPackage package, ContainerPath targetContainerPath)
    {
      try
      {
        // The collection must exist before any meta or property can be set on it. A storage's "/" always exists.
        if (targetContainerPath.Value != "/")
          await store.CreateCollectionAsync(targetContainerPath);
        // Each meta name is written separately, so a meta set on the target under the same name
        // gets the packaged value.
        foreach (var metaData in package.AllMeta)
        {
          await store.SetMetaAsync(targetContainerPath, metaData.Key, metaData.Value);
        }

        // The ACL is written only when entries exist, so an empty list leaves the target's access
        // settings untouched.
        if (package.AccessList.Count > 0)
        {
          await store.SetPropertyValuesAsync(targetContainerPath, PropertyNames.ACL, package.AccessList);
        }

        if (!string.IsNullOrWhiteSpace(package.Desc))
        {
          await store.SetPropertyValueAsync(targetContainerPath, PropertyNames.Description, package.Desc);
        }

        // Whitespace-only values are skipped rather than written, so the target keeps whatever
        // value it already has.
        if (!string.IsNullOrWhiteSpace(package.Owner))
        {
          await store.SetPropertyValueAsync(targetContainerPath, PropertyNames.Owner, package.Owner);
        }

        if (!string.IsNullOrWhiteSpace(package.Title))
        {
          await store.SetPropertyValueAsync(targetContainerPath, PropertyNames.Title, package.Title);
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
