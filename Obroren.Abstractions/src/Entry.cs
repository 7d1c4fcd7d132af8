/*
 * Immutable record of one entry's path, timestamps, hidden and read-only flags, content length and
 * checksum, exposed through IEntry; values are fixed at construction.
 */
using System;
using Obroren.Types;

namespace Obroren.Abstractions
{
    public class Entry : IEntry
    {
        /// <summary>
        /// Other properties keep their defaults: DateTime.MinValue dates, false flags,
        /// ContentLength 0 and a null CheckSum.
        /// </summary>
        public Entry(EntryPath resourcePath)
        {
            Path = resourcePath;
        }

        public Entry(EntryPath path, DateTime creationDate, DateTime lastWriteDate, bool isHidden, bool isReadOnly,
            long contentLength, string checkSum)
        {
            Path = path;
            CreationDate = creationDate;
            LastWriteDate = lastWriteDate;
            IsHidden = isHidden;
            IsReadOnly = isReadOnly;
            ContentLength = contentLength;
            CheckSum = checkSum;
        }

        public EntryPath Path { get; }

        public DateTime LastWriteDate { get; }

        public DateTime CreationDate { get; }

        public bool IsHidden { get; }

        public bool IsReadOnly { get; }

        public long ContentLength { get; }

        public string CheckSum { get; }
    }
}
