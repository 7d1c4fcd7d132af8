/*
 * Declares a memberless internal marker attribute, applied to the nullable attribute in this
 * assembly, that may target assemblies and type declarations and is not inherited.
 */
#pragma warning disable 436
#pragma warning disable 1591

namespace Microsoft.CodeAnalysis
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [System.AttributeUsage(System.AttributeTargets.Assembly | System.AttributeTargets.Class | System.AttributeTargets.Delegate | System.AttributeTargets.Enum | System.AttributeTargets.Interface | System.AttributeTargets.Struct, Inherited = false)]
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
