/*
 * Immutable record of a container's path, timestamps and hidden and read-only flags, exposed
 * through IContainer; the short constructor sets only the path.
 */
using System;
using Obroren.Types;

namespace Obroren.Abstractions
{
    public class Container : IContainer
    {
        /// <summary>
        /// Leaves both dates at default(DateTime), which is DateTime.MinValue, and both flags
        /// false.
        /// </summary>
        public Container(ContainerPath path)
        {
            Path = path;
        }

        public Container(ContainerPath path, DateTime creationDate, DateTime lastWriteDate, bool isHidden,
            bool isReadOnly)
        {
            Path = path;
            CreationDate = creationDate;
            LastWriteDate = lastWriteDate;
            IsHidden = isHidden;
            IsReadOnly = isReadOnly;
        }

        public ContainerPath Path { get; }

        public DateTime LastWriteDate { get; }

        public DateTime CreationDate { get; }

        public bool IsHidden { get; }

        public bool IsReadOnly { get; }
    }
}
