/*
 * Contract pairing an index field name with a property name.
 */
using System.Diagnostics.CodeAnalysis;

namespace Obroren.Library.Indexing
{
    public interface IFieldSearcher
    {
        [NotNull]
        public string FieldName { get; set; }
        [NotNull]
        public string PropertyName { get; set; }
    }
}
