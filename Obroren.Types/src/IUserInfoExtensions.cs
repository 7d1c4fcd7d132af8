/*
 * Derives identity facts from an IUserInfo: comparisons on its user id, a guest test, role
 * membership, profile values and a claims list. Profile getters check ContainsKey before indexing,
 * so each call reads the property dictionary twice. Claims combines the id, the roles and every
 * property into one list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

namespace Obroren.Types {
	/// <summary>
	/// Profile readers return an empty string when a key is missing. Keys are
	/// lowercase: 'givenname', 'surname', 'emailaddress'.
	/// </summary>
	public static class IUserInfoExtensions {
		public static bool IsNameEquals(this IUserInfo userInfo, UserId other) {
			return userInfo.UserId().Equals(other);
		}

		public static bool IsNameEquals(this IUserInfo userInfo, string other) {
			return userInfo.UserId().Equals(other);
		}

		public static bool IsGuest(this IUserInfo userInfo) {
			// Matches any id that starts with 'guest', ignoring case, so 'guest' and 'Guest42'
			// both count as guests.
			return userInfo.UserId().ToString().StartsWith("guest", StringComparison.OrdinalIgnoreCase);
		}

		public static bool IsInRole(this IUserInfo userInfo, RoleId roleId) {
			return userInfo.GetRoles().Any(r =>r.Equals(roleId));
		}

		public static string EmailAddress(this IUserInfo userInfo) {
			if(!userInfo.GetProperties().ContainsKey("emailaddress")) {
				return string.Empty;
			}
			return userInfo.GetProperties()["emailaddress"];
		}

		public static string Language(this IUserInfo userInfo) {
			if(!userInfo.GetProperties().ContainsKey("language")) {
				return string.Empty;
			}
			// Only the language is lowercased; the other profile getters return values as stored.
			return userInfo.GetProperties()["language"].ToLowerInvariant();
		}

		public static string GivenName(this IUserInfo userInfo) {
			if(!userInfo.GetProperties().ContainsKey("givenname")) {
				return string.Empty;
			}
			return userInfo.GetProperties()["givenname"];
		}

		public static string SurName(this IUserInfo userInfo) {
			if(!userInfo.GetProperties().ContainsKey("surname")) {
				return string.Empty;
			}
			return userInfo.GetProperties()["surname"];
		}

		/// <summary>
		/// Returns the user's language if a supported entry matches it ignoring case; otherwise
		/// returns the first supported entry. For example, 'DE' with ['en','de'] gives 'de', and
		/// 'fr' gives 'en'. An empty list with no match makes [0] throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		public static string Language(this IUserInfo userInfo, IEnumerable<string> supportedLanguages) {
			var userLang = userInfo.Language().ToLowerInvariant();
			var supportedLang = supportedLanguages.ToList();
			if(supportedLang.FindIndex(lang => lang.Equals(userLang, StringComparison.OrdinalIgnoreCase)) != -1) {
				return userLang;
			}
			return supportedLang[0];
		}

		/// <summary>
		/// The id is used for both the name-identifier and the name claim types. Every claim is
		/// typed as an XML Schema string.
		/// </summary>
		public static List<Claim> Claims(this IUserInfo userInfo) {
			var l = new List<Claim> {
				new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier",userInfo.UserId(),  "http://www.w3.org/2001/XMLSchema#string"),
				new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", userInfo.UserId(), "http://www.w3.org/2001/XMLSchema#string"),
			};

			// Adds one role claim per role, in the order GetRoles yields them.
			foreach(var role in userInfo.GetRoles()) {
				l.Add(new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/role", role, "http://www.w3.org/2001/XMLSchema#string"));
			}

			foreach(var p in userInfo.GetProperties()) {
				// Keys are lowercased only for matching. The three known profile keys map to
				// standard claim types; any other key becomes the claim type unchanged, in its
				// original case.
				switch(p.Key.ToLowerInvariant()) {
					case "givenname":
						l.Add(new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/givenname", p.Value, "http://www.w3.org/2001/XMLSchema#string"));
					break;
					case "emailaddress":
						l.Add(new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress", p.Value, "http://www.w3.org/2001/XMLSchema#string"));
					break;
					case "surname":
						l.Add(new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/surname", p.Value, "http://www.w3.org/2001/XMLSchema#string"));
					break;
					default:
						l.Add(new Claim(p.Key, p.Value, "http://www.w3.org/2001/XMLSchema#string"));
						break;
				}
			}

			return l;
		}

	}
}
