/*
 * Maps storage-layer types onto their WebDAV counterparts through a family of ToDavType extension
 * overloads. Paths become collection or entry paths, resource, version and lock info are copied
 * field by field, enums are translated by switch, and exceptions are wrapped as DAVException.
 * Several overloads call others, so lock info converts its depth and lock root, and a
 * resource-info result converts its success value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Functional;
using Obroren.HelperLibrary;
using Obroren.Types;
using Obroren.WebDAV.Abstractions;
using DepthType = Obroren.WebDAV.Abstractions.DepthType;

namespace Obroren.DAV;

internal static class ConversionsToDavType
{
    public static IDavResourcePath ToDavType(this IResourcePath resourcePath)
    {
        // The collection flag alone picks the path type; the value string is passed through
        // unchanged.
        if (resourcePath.IsCollectionPath)
        {
            return new DavCollectionPath(resourcePath.Value);
        }
        else
        {
            return new DavEntryPath(resourcePath.Value);
        }
    }


    /// <summary>
    /// This concrete ResourcePath overload follows the same collection-or-entry rule as the
    /// interface version.
    /// </summary>
    public static IDavResourcePath ToDavType(this ResourcePath resourcePath)
    {
        if (resourcePath.IsCollectionPath)
        {
            return new DavCollectionPath(resourcePath.Value);
        }
        else
        {
            return new DavEntryPath(resourcePath.Value);
        }
    }

    public static IDavEntryPath ToDavType(this EntryPath entryPath)
    {
        return new DavEntryPath(entryPath.Value);
    }

    public static IDavCollectionPath ToDavType(this ContainerPath containerPath)
    {
        return new DavCollectionPath(containerPath.Value);

    }

    public static IDavResourceInfo ToDavType(this IResourceInfo resourceInfo)
    {
        // An empty version number becomes an empty string instead of its ToString text, and the id
        // is also flattened to its string form.
        var version = resourceInfo.VersionNumber.IsEmpty() ? string.Empty : resourceInfo.VersionNumber.ToString();
        return new DavResourceInfo(resourceInfo.Id.ToString(),
                                   resourceInfo.Path.ToDavType(),
                                   resourceInfo.CreationDate,
                                   resourceInfo.LastWriteDate,
                                   resourceInfo.IsHidden,
                                   resourceInfo.IsReadOnly,
                                   resourceInfo.ContentLength,
                                   resourceInfo.ContentCheckSum,
                                   resourceInfo.ETag,
                                   version);
    }

    public static SortedList<string, IDavVersionInfo> ToDavType(this SortedList<VersionNumber, IVersionInfo> versionList)
    {
        // Null in gives null out rather than an empty list.
        if (versionList == null)
        {
            return null;
        }

        var versions = new SortedList<string, IDavVersionInfo>();
        foreach (var version in versionList)
        {
            // Keys become version-number strings, so the new list sorts in string order; for
            // example, "10" would sort before "2" if the numbers render that way. SortedList.Add
            // throws if two version numbers render to the same string.
            versions.Add(version.Key.ToString(), version.Value.ToDavType());
        }

        return versions;
    }

    public static IDavVersionInfo ToDavType(this IVersionInfo v)
    {
        // A missing successor version stays null instead of becoming a string.
        return new DavVersionInfo(v.VersionNumber.ToString(),
                                       v.LastModified,
                                       v.ContentLength,
                                       v.CreatorDisplayName,
                                       v.VersionStatus,
                                       v.SuccessorVersionNumber?.ToString(),
                                       v.CheckedIn,
                                       v.CheckedOut,
                                       v.Comment,
                                       v.CheckSum);
    }

    public static IDavLockInfo ToDavType(this ILockInfo lockInfo)
    {
        // LockOwner and UserName are cast to string explicitly. Depth and lock root go through
        // their own overloads, so an unknown depth throws here.
        return new DavLockInfo
        {
            Locktype = lockInfo.Locktype,
            Lockscope = lockInfo.Lockscope,
            Depth = lockInfo.Depth.ToDavType(),
            LockOwner = (string)lockInfo.LockOwner,
            UserName = (string)lockInfo.UserName,
            ForCheckOut = lockInfo.ForCheckOut,
            LockeduntilUTC = lockInfo.LockeduntilUTC,
            Locktoken = lockInfo.Locktoken,
            Lockroot = lockInfo.Lockroot.ToDavType()
        };
    }

    public static Result<IDavResourceInfo> ToDavType(this Result<IResourceInfo> resourceInfoResult)
    {
        // Success converts the value, while failure carries the same exception forward without
        // wrapping it.
        return resourceInfoResult.Match(r => Result<IDavResourceInfo>.Ok(r.ToDavType()),
                                                       ex => Result<IDavResourceInfo>.Fail(ex));

    }

    public static WebDAV.Abstractions.ExistResult ToDavType(this Obroren.Abstractions.ExistResult existResult)
    {
        // Unlisted enum values throw ArgumentException rather than mapping to a default.
        return existResult switch
        {
            Obroren.Abstractions.ExistResult.DoesNotExist => WebDAV.Abstractions.ExistResult.None,
            Obroren.Abstractions.ExistResult.EntryExists => WebDAV.Abstractions.ExistResult.Entry,
            Obroren.Abstractions.ExistResult.CollectionExists => WebDAV.Abstractions.ExistResult.Container,
            _ => throw new ArgumentException("cannot convert type ExistResult to DavType", nameof(existResult))
        };
    }

    public static DepthType ToDavType(this LockDepth depth)
    {
        // Zero, One and Infinity map to resource-only, resource-plus-children and infinite depth;
        // anything else throws.
        return depth switch
        {
            LockDepth.Zero => DepthType.ResourceOnly,
            LockDepth.One => DepthType.ResourceChildren,
            LockDepth.Infinity => DepthType.Infinity,
            _ => throw new ArgumentException("cannot convert type LockDepth to DavType", nameof(depth))
        };
    }

    public static IDavPrivilege ToDavType(this IPrivilege privilege)
    {
        // Aggregate is converted with a further ToDavType call, so nested privileges are converted
        // too.
        return new DavPrivilege
        {
            Value = privilege.Value,
            Description = privilege.Description,
            IsAbstract = privilege.IsAbstract,
            Aggregate = privilege.Aggregate.ToDavType()
        }; 
    }

    public static IEnumerable<IDavPrivilege> ToDavType(this IEnumerable<IPrivilege> privileges)
    {
        // Select is lazy: each privilege is converted when the result is enumerated, not when this
        // method returns.
        return privileges.Select(p => p.ToDavType());
    }

    public static DAVException ToDavType(this ObrorenException dex)
    {
        // Keeps the original exception as the inner exception and casts the application error code
        // to int.
        return new DAVException(dex.HttpStatusCode, (int)dex.AppErrorCode, dex.Message, dex);
    }

    /// <summary>
    /// The runtime type check means a ObrorenException typed as Exception still keeps its status
    /// and code. Any other exception becomes 500 with application code 0.
    /// </summary>
    public static DAVException ToDavType(this Exception ex)
    {
        if (ex is ObrorenException dex)
            return new DAVException(dex.HttpStatusCode, (int)dex.AppErrorCode, dex.Message, dex);

        return new DAVException(System.Net.HttpStatusCode.InternalServerError, 0, ex.Message, ex);
    }


}
