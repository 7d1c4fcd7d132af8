using System;

namespace Obroren.Types {
	internal static class ResourcePathHelper {
		/// <summary>
		/// Includes the dot: 'a.pdf' gives '.pdf'. No dot in the name gives empty.
		/// </summary>
		public static string GetExtension(string resourceName) {
			var idx = resourceName.LastIndexOf('.');
			if (idx > -1 && idx > resourceName.LastIndexOf('/')) {
				return resourceName.Substring(idx);
			}
			return string.Empty;
		}

		public static string GetFileName(string resourceName) {
			var idx = resourceName.LastIndexOf('/');

			if(idx > -1) {
				return resourceName.Substring(idx + 1);
			}

			return resourceName;
		}
	}
}
