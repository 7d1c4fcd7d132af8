/*
 * A read-only view of a resource: its path, its hidden and read-only flags, creation and
 * last-write times, and content length.
 */
using System;
using System.IO;
using Obroren.Common;
using Obroren.Base;

namespace Obroren.Web.DAV.Server
{
    public interface IDavResource
    {
        bool IsReadOnly { get; }
        bool IsHidden { get; }
        ResourcePath Path { get; }
        DateTime CreationDate { get; }
        DateTime LastWriteDate { get; }
        long ContentLength { get; }

    }
}
