/*
 * Read-only view of a container's path, timestamps and hidden and read-only flags, implemented by
 * Container.
 */
using System;
using Obroren.Types;

namespace Obroren.Abstractions
{
    public interface IContainer
    {
        ContainerPath Path { get; }

        DateTime LastWriteDate { get; }

        DateTime CreationDate { get; }

        bool IsHidden { get; }

        bool IsReadOnly { get; }
    }
}
