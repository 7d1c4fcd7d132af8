/*
 * Builds a plain IDavResource snapshot of a stored item's metadata: path, read-only and hidden
 * flags, creation and last-write times, and length. The two Create overloads differ only in their
 * source. A container always gets a ContentLength of 0, while an entry keeps its own length.
 */
using System;
using Obroren.Abstractions;
using Obroren.Common;

namespace Obroren.Web.DAV.Server
{
    public class DavResource : IDavResource
    {
        public bool IsReadOnly { get; set; }
        public bool IsHidden { get; set; }
        public ResourcePath Path { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime LastWriteDate { get; set; }
        public long ContentLength { get; set; }

        public static IDavResource Create(IContainer container)
        {
            return new DavResource()
            {
                Path = container.Path,
                IsReadOnly = container.IsReadOnly,
                IsHidden = container.IsHidden,
                CreationDate = container.CreationDate,
                LastWriteDate = container.LastWriteDate,
                ContentLength = 0
            };
        }

        public static IDavResource Create(IEntry entry)
        {
            return new DavResource()
            {
                Path = entry.Path,
                IsReadOnly = entry.IsReadOnly,
                IsHidden = entry.IsHidden,
                CreationDate = entry.CreationDate,
                LastWriteDate = entry.LastWriteDate,
                ContentLength = entry.ContentLength
            };
        }
    }
}
