#pragma warning disable CA1050

namespace System.Runtime.CompilerServices
{
   [AttributeUsage(AttributeTargets.Class        | AttributeTargets.Property  | AttributeTargets.Field 
                 | AttributeTargets.Event        | AttributeTargets.Parameter | AttributeTargets.ReturnValue 
                 | AttributeTargets.GenericParameter, 
                   AllowMultiple = false, 
                   Inherited = false)]
   sealed partial class NullableAttribute : Attribute
   {
      /// <summary>
      /// The single flag is wrapped in a one-element array, so both constructors leave the flags in
      /// the same array form.
      /// </summary>
      public NullableAttribute(byte p)
      {
         this.NullableFlags = new byte[1] { p };
      }

      public NullableAttribute(byte[] p)
      {
         // The array is stored as given, not copied, so later changes made by the caller to that
         // array show through.
         this.NullableFlags = p;
      }
   }
}

namespace System.Runtime.CompilerServices
{
   [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method 
                 | AttributeTargets.Interface | AttributeTargets.Delegate, 
                   AllowMultiple = false, 
                   Inherited = false)]
   sealed partial class NullableContextAttribute : Attribute
   {
      public NullableContextAttribute(byte p)
      {
         this.Flag = p;
      }
   }
}

namespace Microsoft.CodeAnalysis
{
   /// <summary>
   /// Carries no data; only its presence on a type matters.
   /// </summary>
   sealed class EmbeddedAttribute : Attribute
   {
      public EmbeddedAttribute()
      {
      }
   }
}
