/*
 * String helpers that return the text from the last '.' or '/'. The marker itself is kept, so
 * "a/b.pdf" gives ".pdf" and "/b.pdf".
 */
using System;

namespace Obroren.Types {
	internal static class ResourcePathHelper {
		public static string GetExtension(string resourceName) {
			var idx = resourceName.LastIndexOf('.');
			if (idx > -1) {
				return resourceName.Substring(idx);
			}
			return string.Empty;
		}

		public static string GetFileName(string resourceName) {
			var idx = resourceName.LastIndexOf('/');

			if(idx > -1) {
				return resourceName.Substring(idx);
			}

			return resourceName;
		}
	}
}
