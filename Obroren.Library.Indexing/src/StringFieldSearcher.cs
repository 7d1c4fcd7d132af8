/*
 * Collects string comparison conditions per property while a query is parsed. Eval is called once
 * per condition, keeps one searcher per property name in the caller's dictionary, and sets the
 * flag and value for the operator it is given; the flags and values are public for the code that
 * builds the query from them.
 */
using System;
using System.Collections.Generic;

namespace Obroren.Library.Indexing
{
	public class StringFieldSearcher: IFieldSearcher
	{
		public StringFieldSearcher(string fieldName, string propertyName)
		{
			FieldName = fieldName;
			PropertyName = propertyName;
		}

		public string FieldName { get; set; }
		public string PropertyName { get; set; }

		/// <summary>
		/// Range flags share values: lt and lte both write maxValue, gt and gte both write
		/// minValue.
		/// </summary>
		public bool gte = false;
		public bool gt = false;
		public bool lte = false;
		public bool lt = false;
		public bool eq = false;
		public bool like = false;
		public bool contains = false;

		public string minValue = String.Empty;
		public string maxValue = String.Empty;
		public string eqValue = String.Empty;
		public string likeValue = String.Empty;
		public string containsValue = String.Empty;

		/// <summary>
		/// fieldvalue and comp_op must be non-null. Whitespace-only values are ignored before any
		/// searcher is created. Operators match ignoring case, and an unknown one creates or
		/// returns the entry with no flag set. Flags accumulate while values overwrite: "gt" with
		/// "5" then "gte" with "7" leaves gt and gte both true and minValue "7".
		/// </summary>
		public static void Eval(Dictionary<string, IFieldSearcher> fieldSearchers,
			string fieldName, string propertyName, string comp_op, string fieldvalue)
		{
			fieldvalue = fieldvalue.Trim();

			if (fieldvalue.Length <= 0)
				return;

			StringFieldSearcher stringFieldSearcher;

			// An existing entry keeps the FieldName from its first call, and it must be a
			// StringFieldSearcher or the cast throws InvalidCastException.
			if (fieldSearchers.ContainsKey(propertyName))
				stringFieldSearcher = (StringFieldSearcher)fieldSearchers[propertyName];
			else
			{
				stringFieldSearcher = new StringFieldSearcher(fieldName, propertyName);
				fieldSearchers.Add(propertyName, stringFieldSearcher);
			}

			if (comp_op.Equals("eq", StringComparison.OrdinalIgnoreCase))
			{
				stringFieldSearcher.eq = true;
				stringFieldSearcher.eqValue = fieldvalue;
			}

			if (comp_op.Equals("lt", StringComparison.OrdinalIgnoreCase))
			{
				stringFieldSearcher.lt = true;
				stringFieldSearcher.maxValue = fieldvalue;
			}

			if (comp_op.Equals("gt", StringComparison.OrdinalIgnoreCase))
			{
				stringFieldSearcher.gt = true;
				stringFieldSearcher.minValue = fieldvalue;
			}

			if (comp_op.Equals("lte", StringComparison.OrdinalIgnoreCase))
			{
				stringFieldSearcher.lte = true;
				stringFieldSearcher.maxValue = fieldvalue;
			}

			if (comp_op.Equals("gte", StringComparison.OrdinalIgnoreCase))
			{
				stringFieldSearcher.gte = true;
				stringFieldSearcher.minValue = fieldvalue;
			}

			if (comp_op.Equals("like", StringComparison.OrdinalIgnoreCase))
			{
				stringFieldSearcher.like = true;
				stringFieldSearcher.likeValue = fieldvalue;
			}
		}
	}
}
