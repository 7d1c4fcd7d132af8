/*
 * Supplies the NullableAttribute type the C# compiler uses to record nullable annotations, marked
 * Embedded; NullableFlags holds the flag bytes, and the single-byte constructor wraps its value in
 * a one-element array.
 */
#pragma warning disable 436
#pragma warning disable 1591

namespace System.Runtime.CompilerServices
{
    using System;
    using System.Diagnostics.CodeAnalysis;


    [Microsoft.CodeAnalysis.EmbeddedAttribute] 
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter,
    AllowMultiple = false,
    Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte k)
        {
            NullableFlags = new[] { k };
        }

        public NullableAttribute(byte[] k)
        {
            NullableFlags = k;
        }

    }
}
