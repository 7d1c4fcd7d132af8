/*
 * Read-only view of an entry's path, timestamps, flags, content length and checksum; Entry
 * implements it.
 */
using System;
using Obroren.Types;

namespace Obroren.Abstractions
{
    public interface IEntry
    {
        EntryPath Path { get; }

        DateTime LastWriteDate { get; }

        DateTime CreationDate { get; }

        bool IsHidden { get; }

        bool IsReadOnly { get; }

        long ContentLength { get; }

        string CheckSum { get; }
    }
}
