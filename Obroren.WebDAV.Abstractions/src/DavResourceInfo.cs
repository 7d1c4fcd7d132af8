/*
 * Describes one stored resource, covering identity, path, dates, flags, size and version data, and
 * reads whether it is a collection from the path rather than storing it. The full constructor
 * checks that collection paths carry no checksum, version label or content length; the path-only
 * constructor fills neutral defaults; Collection builds a collection entry after checking the path
 * kind.
 */
using System;
using System.Collections.Generic;
using Obroren.WebDAV.Base;

namespace Obroren.WebDAV.Abstractions;

public class DavResourceInfo : IDavResourceInfo
{
    public string Id { get; set; }

    public IDavResourcePath Path { get; set; }
    public bool IsReadOnly { get; set; }

    public bool IsHidden { get; set; }
    public DateTime CreationDate { get; set; }
    public DateTime LastWriteDate { get; set; }
    public long ContentLength { get; set; }

    /// <summary>
    /// ETag, ContentCheckSum and VersionLabel are get-only, so only the constructors set them.
    /// </summary>
    public string ETag { get; }
    public string ContentCheckSum { get; }

    public string VersionLabel { get; }

    /// <summary>
    /// Derived from the path's trailing slash on each read, so it follows any later change to Path.
    /// </summary>
    public bool IsCollection => Path.IsCollectionPath;

    public List<string> PreviewTypes { get; set; }

    public DavResourceInfo(
        string id, 
        IDavResourcePath path, 
        DateTime creationDate,
        DateTime lastWriteDate,
        bool isHidden, 
        bool isReadOnly,
        long contentLength,
        string contentCheckSum,
        string eTag,
        string versionLabel)
    {
        // For collections, a non-empty checksum, a non-empty version label or a non-zero length
        // throws a plain Exception before any field is set; versionLabel must not be null here,
        // since its Length is read.
        if (path.IsCollectionPath) // assert collection properties
        {
            if (!string.IsNullOrEmpty(contentCheckSum))
            {
                throw new Exception("Content CheckSum must be empty for collections");
            }

            if (versionLabel.Length > 0)
            {
                throw new Exception("Version number must be empty for collections");
            }

            if (contentLength != 0L)
            {
                throw new Exception("Content length must be zero for collections");
            }
        }
        Id = id;
        Path = path;
        CreationDate = creationDate;
        LastWriteDate = lastWriteDate;
        IsHidden = isHidden;
        IsReadOnly = isReadOnly;
        ContentLength = contentLength;
        ContentCheckSum = contentCheckSum;
        ETag = eTag;
        VersionLabel = versionLabel;  
    }    

    /// <summary>
    /// Uses empty strings, zero length and DateTime.MinValue dates; PreviewTypes is not assigned
    /// and stays null.
    /// </summary>
    public DavResourceInfo(DavResourcePath path)
    {
        Id = string.Empty;
        Path = path;
        CreationDate = DateTime.MinValue;
        LastWriteDate = DateTime.MinValue;
        IsHidden = false;
        IsReadOnly = false;
        ContentLength = 0;
        ContentCheckSum = string.Empty;
        ETag = string.Empty;
        VersionLabel = string.Empty;
    }

    /// <summary>
    /// Passes DateTime.MinValue as the last write date, length 0 and empty checksum and version
    /// label, so the full constructor's collection checks always pass once the path check has.
    /// </summary>
    public static DavResourceInfo Collection(string id, DavResourcePath path, DateTime creationDate, bool isHidden, bool isReadOnly, string eTag)
    {
        if (!path.IsCollectionPath)
        {
            throw new Exception("Path must be collection path");
        }
        return new DavResourceInfo(id, path, creationDate, DateTime.MinValue, isHidden, isReadOnly, 0, string.Empty, eTag, string.Empty);
    }
}
