/*
 * Declares internal NullableAttribute and NullableContextAttribute types in
 * System.Runtime.CompilerServices, each sealed, not inherited and allowed once per target, that
 * record nullability as bytes.
 */
namespace System.Runtime.CompilerServices
{
    using System;

    #pragma warning disable SA1649

    [AttributeUsage(
    AttributeTargets.Class |
    AttributeTargets.Property |
    AttributeTargets.Field |
    AttributeTargets.Event |
    AttributeTargets.Parameter |
    AttributeTargets.ReturnValue |
    AttributeTargets.GenericParameter,
    AllowMultiple = false,
    Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute
{
    /// <summary>
    /// A single byte is stored as a one-element array, so both constructors leave NullableFlags
    /// holding an array.
    /// </summary>
    public NullableAttribute(byte b)
    {
        this.NullableFlags = new[] { b };
    }

    public NullableAttribute(byte[] bArray)
    {
        this.NullableFlags = bArray;
    }
}

    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Struct |
        AttributeTargets.Method |
        AttributeTargets.Interface |
        AttributeTargets.Delegate,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed partial class NullableContextAttribute : Attribute
    {
        public NullableContextAttribute(byte b)
        {
            this.Flag = b;
        }
    }
}
