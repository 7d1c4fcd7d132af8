#pragma warning disable 436
#pragma warning disable 1591

namespace System.Runtime.CompilerServices
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Specifies the default nullable flag used for members in attributed scope.
    /// </summary>
    [Microsoft.CodeAnalysis.EmbeddedAttribute]
    [AttributeUsage(
        AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Struct,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        /// <summary>
        /// A single byte for the whole attributed scope, unlike NullableAttribute's array. It acts
        /// as the default for members declared in that scope.
        /// </summary>
        public readonly byte Flag;

        /// <summary>
        /// Initializes the attribute with a single byte.
        /// </summary>
        public NullableContextAttribute(byte k)
        {
            Flag = k;
        }
    }
}
