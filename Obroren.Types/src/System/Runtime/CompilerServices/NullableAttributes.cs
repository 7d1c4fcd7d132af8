/*
 * Internal declarations of the nullable-metadata attributes, each allowed once per target and not
 * inherited by derived members. NullableAttribute keeps its flags as a byte array, and
 * NullableContextAttribute keeps a single byte. Both only store what their constructor receives.
 */
namespace System.Runtime.CompilerServices;

/// <summary>
/// C# 8 NullableAttribute declaration needed to enhance library usage.
/// </summary>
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
    /// Wraps the single byte in a one-element array, so both constructors leave the flags in the
    /// same array shape.
    /// </summary>
    public NullableAttribute(byte a)
    {
        NullableFlags = new[] { a };
    }

    public NullableAttribute(byte[] a)
    {
        NullableFlags = a;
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
    /// <summary>
    /// Keeps the one context byte as given.
    /// </summary>
    public NullableContextAttribute(byte a)
    {
        Flag = a;
    }
}
