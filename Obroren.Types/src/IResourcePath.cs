/*
 * Declares a resource path contract that can be compared directly against a plain string.
 */
using System;

namespace Obroren.Types
{
#pragma warning disable CA1710

    public interface IResourcePath : IEquatable<string>
    {
        string Value { get; set; }
        bool IsCollectionPath { get; }
        bool IsRoot { get; }
        string ResourceName { get; }
    }
#pragma warning restore CA1710
}
