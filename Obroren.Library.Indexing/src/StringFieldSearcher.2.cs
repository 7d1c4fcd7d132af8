/*
 * Collects string comparison conditions for one property. The static Eval finds or creates the
 * searcher keyed by property name in a shared dictionary. It then sets the flag and value for the
 * named operator, so repeated calls build up a range on one searcher.
 */
using System.Diagnostics.CodeAnalysis;

namespace Obroren.Library.Indexing
{
    public class StringFieldSearcher : IFieldSearcher
    {
        public StringFieldSearcher(string fieldName, string propertyName)
        {
            FieldName = fieldName;
            PropertyName = propertyName;
        }
        [NotNull]
        public string FieldName { get; set; }
        [NotNull]
        public string PropertyName { get; set; }

        /// <summary>
        /// Set by Eval, one per operator; several can be true at once.
        /// </summary>
        public bool gte = false;
        public bool gt = false;
        public bool lte = false;
        public bool lt = false;
        public bool eq = false;
        public bool like = false;
        public bool contains = false;

        /// <summary>
        /// lt and lte both write maxValue, and gt and gte both write minValue, so the later call's
        /// value wins.
        /// </summary>
        public string minValue = string.Empty;
        public string maxValue = string.Empty;
        public string eqValue = string.Empty;
        public string likeValue = string.Empty;
        public string containsValue = string.Empty;
        
        public static void Eval(
            Dictionary<string, IFieldSearcher> fieldSearchers,
            string fieldName,
            string propertyName,
            string comp_op,
            string fieldvalue
            )
        {
            fieldvalue = fieldvalue.Trim();
            // A blank value, after trimming, adds nothing and registers no searcher.
            if(fieldvalue.Length > 0)
            {
                StringFieldSearcher searcher;
                if (fieldSearchers.ContainsKey(propertyName))
                {
                    // The cast throws InvalidCastException if another IFieldSearcher type is
                    // stored under this property name.
                    searcher = (StringFieldSearcher)fieldSearchers[propertyName];
                }
                else
                {
                    searcher = new StringFieldSearcher(fieldName, propertyName);
                    fieldSearchers.Add(propertyName, searcher);
                }

                // Operator names match case-insensitively. A name that is none of the six leaves
                // every flag unchanged, but the searcher stays registered. Example: calls with
                // ("gte", " b ") and then ("lt", "m") leave gte set with minValue "b" and lt set
                // with maxValue "m".
                if (comp_op.Equals("eq", StringComparison.OrdinalIgnoreCase))
                {
                    searcher.eq = true;
                    searcher.eqValue = fieldvalue;
                }
                if (comp_op.Equals("lt", StringComparison.OrdinalIgnoreCase))
                {
                    searcher.lt = true;
                    searcher.maxValue = fieldvalue;
                }
                if (comp_op.Equals("gt", StringComparison.OrdinalIgnoreCase))
                {
                    searcher.gt = true;
                    searcher.minValue = fieldvalue;
                }
                if (comp_op.Equals("lte", StringComparison.OrdinalIgnoreCase))
                {
                    searcher.lte = true;
                    searcher.maxValue = fieldvalue;
                }
                if (comp_op.Equals("gte", StringComparison.OrdinalIgnoreCase))
                {
                    searcher.gte = true;
                    searcher.minValue = fieldvalue;
                }
                if (comp_op.Equals("like", StringComparison.OrdinalIgnoreCase))
                {
                    searcher.like = true;
                    searcher.likeValue = fieldvalue;
                }
            }
            
        }
    }
}
