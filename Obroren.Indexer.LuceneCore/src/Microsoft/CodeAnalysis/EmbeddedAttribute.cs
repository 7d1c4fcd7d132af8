/*
 * Declares an internal sealed attribute type with no members beyond an empty public constructor.
 */
namespace Microsoft.CodeAnalysis
{
    using System;

    #pragma warning disable SA1649

    /// <summary>
    /// Nullable Attributes clone.
    /// </summary>
    internal sealed class EmbeddedAttribute : Attribute
    {
        public EmbeddedAttribute()
        {
        }
    }
}
