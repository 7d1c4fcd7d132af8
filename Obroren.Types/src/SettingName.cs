using System;
using System.Linq;

namespace Obroren.Types {
	/// <summary>
	/// Names like 'client.view.showusername'. All equality checks ignore case.
	/// </summary>
	public class SettingName : IEquatable<string>, IComparable<string> {
		/// <summary>
		/// Characters acceptable/
		/// </summary>
		private static readonly char[] validChars = "abcdefghijklmnopqrstuvwxyz0123456789-_$.".ToCharArray();

		/// <summary>
		/// Stores the actual value
		/// </summary>
		private readonly string _value;

		/// <summary>
		/// Ctor
		/// 
		/// Format of the setting is 'client.view.showusername' Lowercase exact match is required. 
		/// </summary>
		/// <param name="value"></param>
		public SettingName(string value) {
			if(value == null) {
				throw new ArgumentNullException("value");
			}

			if(value.Length == 0) {
				throw new ArgumentOutOfRangeException("value","SettingName cannot be zero length.");
			}

			// Accepted lengths are 1 to 120 characters.
			if(value.Length > 120) {
				throw new ArgumentOutOfRangeException("value", "SettingName length cannot be greater than 120 chars.");
			}

			// Checked after lowercasing, so capitals pass and are stored as given.
			if(value.ToLowerInvariant().ToCharArray().Any(c => !validChars.Contains(c))) {
				throw new ArgumentOutOfRangeException("value", "SettingName can only have the A-Z 0-9 -_$. characters.");
			}

			// Dots separate parts, so 'a..b' is rejected. A leading or trailing single dot is
			// still allowed.
			if(value.IndexOf("..") > -1){
				throw new ArgumentOutOfRangeException("value", "SettingName cannot have folliwing dots.");
			}

			_value = value;
		}

		/// <summary>
		/// Converts to string via ToString()
		/// </summary>
		/// <returns>String value of the name.</returns>
		public override string ToString() {
			return _value;
		}

		/// <summary>
		/// Compares against the value
		/// </summary>
		/// <param name="other">What to compare with</param>
		/// <returns>Whether this equals the other.</returns>
		bool IEquatable<string>.Equals(string other) {
			if(other==null) {
				return false;
			}
			// Culture-sensitive and case-insensitive.
			return (string.Compare(this._value, other, StringComparison.CurrentCultureIgnoreCase) == 0);
		}

		/// <summary>
		/// Compares against the value.
		/// </summary>
		/// <param name="obj">The other to compare with</param>
		/// <returns>Whether this equals with the other.</returns>
		public override bool Equals(object obj) {
			if (obj == null) {
				return false;
			}
			if (obj is SettingName) {
				// Another SettingName or a string can match. Other types give false.
				return (string.Compare(this._value,((SettingName)obj).ToString(), StringComparison.CurrentCultureIgnoreCase) == 0);
			}
			var objStr = obj as string;
			if (objStr != null) {
				return (string.Compare(this._value, objStr, StringComparison.CurrentCultureIgnoreCase) == 0);
			}
			return false;
		}

		/// <summary>
		/// != operator overloaded.
		/// </summary>
		/// <param name="obj1">Left object</param>
		/// <param name="obj2">Right object</param>
		/// <returns>True/False</returns>
		public static bool operator != (SettingName obj1, object obj2) {
			if ((object)obj1==null) {
				return (obj2 != null);
			}
			else {
				return !obj1.Equals(obj2);
			}
		}

		/// <summary>
		/// == operator overloaded.
		/// </summary>
		/// <param name="obj1">Left object</param>
		/// <param name="obj2">Right object</param>
		/// <returns>True/False</returns>
		public static bool operator == (SettingName obj1, object obj2) {
			if ((object)obj1==null) {
				return (obj2 == null);
			}
			else {
				return obj1.Equals(obj2);
			}
		}

		/// <summary>
		/// == operator overloaded.
		/// </summary>
		/// <param name="a">Left object</param>
		/// <param name="b">Right object</param>
		/// <returns>True/False</returns>
		public static bool operator == (SettingName a, string b) {
			// a.Equals(b) resolves to Equals(object), because the string overload is an explicit
			// interface member.
			if((object)a == null) {
				return (b == null);
			}
			
			return a.Equals(b);
		}

		/// <summary>
		/// != operator overloaded.
		/// </summary>
		/// <param name="a">Left object</param>
		/// <param name="b">Right object</param>
		/// <returns>True/False</returns>
		public static bool operator != (SettingName a, string b) {
			if((object)a == null) {
				return (b != null);
			}
			return !a.Equals(b);
		}

		/// <summary>
		/// Gets hashcode.
		/// </summary>
		/// <returns>Hashcode of this object</returns>
		public override int GetHashCode() {
			return StringComparer.CurrentCultureIgnoreCase.GetHashCode(_value);
		}

		public int CompareTo(string other){
			// string.CompareTo is culture-sensitive and case-sensitive, unlike the equality
			// checks.
			return _value.CompareTo(other);
		}

		/// <summary>
		/// Implicit operator for converting from string to SettingName
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <returns>SettingName obj</returns>
		public static implicit operator SettingName(string value) {
			// Null throws rather than giving a null SettingName.
			if(value == null) {
				throw new ArgumentNullException("value");
			}
			return new SettingName(value);
		}

		/// <summary>
		/// Conversion operator for converting SettingsName to string obj
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <returns>Value as string</returns>
		public static implicit operator string(SettingName value) { 
			// A null SettingName throws rather than giving null.
			if(value == null) {
				throw new ArgumentNullException("value");
			}
			return value.ToString(); 
		}
	}
}
