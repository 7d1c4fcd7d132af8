/*
 * Path operations on ResourcePath, ContainerPath and EntryPath: names, roots, parents and
 * containment. Containment is a case-insensitive prefix test on regulated strings, and a
 * container's trailing slash keeps '/a/' from matching '/ab'. The repository root is the first
 * segment, so '/repo/x/y' belongs to '/repo/'. Results are new ContainerPath or EntryPath objects,
 * whose constructors regulate the string again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obroren.Types {
	public static class ResourcePathExtensions {
		public static string GetExtension(this EntryPath path) {
			return ResourcePathHelper.GetExtension(path.Value);
		}

		public static string GetFileName(this EntryPath path) {
			return ResourcePathHelper.GetFileName(path.Value);
		}
		
		/// <summary>
		/// True when the paths are equal, using Equals' culture-aware case-insensitive comparison,
		/// or when path is a strict descendant.
		/// </summary>
		public static bool IsEqualOrSubResourceOf(this ContainerPath path, ContainerPath containerPath) {
			var cPaths = new ContainerPath[] { containerPath };
			if(path.IsRootPath(cPaths)) {
				return true;
			}
			return path.IsSubResourceOf(cPaths);
		}

		public static bool IsEqualOrSubResourceOf(this EntryPath path, ContainerPath folderPath) {
			if(path.Equals(folderPath)) {
				return true;
			}
			return path.IsSubResourceOf(folderPath);
		}

		public static bool IsEqualOrSubResourceOf(this ResourcePath path, ContainerPath folderPath) {
			if(path.Equals(folderPath)) {
				return true;
			}
			return path.IsSubResourceOf(folderPath);
		}


		/// <summary>
		/// This overload skips the equality test. A constructed EntryPath never ends with '/', so
		/// it cannot equal a container's value.
		/// </summary>
		public static bool IsEqualOrSubResourceOf(this EntryPath path, ContainerPath[] folderPaths) {
			return path.IsSubResourceOf(folderPaths);
		}


		public static string ResourceName(this ResourcePath path) {
			if (!path.IsCollectionPath) {
				return new EntryPath(path.Value).ResourceName();
			}
			return new ContainerPath(path.Value).ResourceName();
		}

		// Gets the resouce name from the path and gives it back
		public static string ResourceName(this EntryPath path) {
			// Returns the text after the last '/'. Regulation guarantees a leading '/', so the
			// index is never -1; '/docs/a.pdf' gives 'a.pdf'.
			return path.Value[(path.Value.LastIndexOf('/') + 1)..];
		}

		public static string ResourceName(this ContainerPath path) {
			// Length 1 can only be the root '/', which has no name.
			if(path.Value.Length == 1) {
				return string.Empty;
			}
			// For example, '/docs/sub/' trims to '/docs/sub', whose last slash is at 5, giving
			// 'sub'.
			var lastIndex = path.Value.TrimEnd('/').LastIndexOf('/');
			return path.Value.TrimEnd('/').Substring(lastIndex + 1);
		}

		public static bool IsRootPath(this ContainerPath path, ContainerPath[] rootPaths) {
			foreach(var root in rootPaths) {
				if(path.Equals(root)) {
					return true;
				}
			}
			return false;
		}

		public static bool IsRootPath(this ContainerPath path) {
			// Regulation collapses repeated slashes, so only '/' has nothing left after trimming.
			return path.Value.Trim('/').Length == 0;
		}

		public static bool IsRepoRoot(this ContainerPath path) {
			var ch = new char[] { '/', '\\' };
			// '/repo/' trims to 'repo' and passes. '/' trims to empty and '/repo/sub/' keeps an
			// inner slash, so both fail.
			var p = path.Value.Trim(ch);
			return p.Length > 0 && p.IndexOfAny(ch) == -1;
		}
		/// <summary>
		/// Checks to see if this path is empty of not.
		/// </summary>
		/// <param name="path">Path to be checked.</param>
		/// <returns>True if empty, false if not.</returns>
		public static bool IsEmpty(this IResourcePath path) {
			// Regulation makes every ResourcePath value at least '/', so this is false for those
			// instances.
			return path.Value.Length == 0;
		}

		public static bool IsInSameRepo(this ResourcePath path, ResourcePath other) {
			// Compares against this path's repository root; if that root is '/', every longer path
			// counts as in the same repository.
			return other.IsSubResourceOf(path.GetRoot());
		}

		public static ContainerPath AppendCollectionName(this ContainerPath baseCollectionPath, string collectionName) {
			// The name is not validated here, so a '/' inside it adds levels. '/docs/' with 'x'
			// gives '/docs/x/'.
			return new ContainerPath(baseCollectionPath.Value + collectionName + "/");
		}

		public static EntryPath AppendEntryName(this ContainerPath baseCollectionPath, string entryName) {
			return new EntryPath(baseCollectionPath.Value + entryName);
		}
		/// <summary>
		/// Gets the repository root of this path
		/// </summary>
		/// <param name="path">The resource path to get the root from</param>
		/// <returns>The root path</returns>
		public static ContainerPath GetRoot(this ResourcePath path) {
			return ((IResourcePath)path).GetRoot();
		}

		public static ContainerPath GetRoot(this IResourcePath path) {
			if(string.IsNullOrEmpty(path.Value)) {
				// A null or empty value maps to the root '/'.
				return new ContainerPath("/");
			}

			if (path.Value == "/") {
				return new ContainerPath(path.Value);
			}

			// The search starts at 1 to skip the leading slash. '/repo/a.pdf' finds 5 and yields
			// '/repo/'; '/a.pdf' has no second slash and yields '/'.
			var firstSep = path.Value.IndexOf('/', 1);
			return new ContainerPath(firstSep > -1 ? path.Value.Substring(0, firstSep + 1) : "/");
		}

		public static bool IsChildOf(this ResourcePath path, ContainerPath containerPath) {
			var parentPath = path.ParentPath();
			// ParentPath returns null only for the root, whose value trims to empty.
			if(parentPath == null) {
				return false;
			}
			// ResourcePath's == delegates to Equals, which ignores case using the current culture.
			return parentPath == containerPath;
		}

		public static bool IsSubResourceOf(this IResourcePath path,IEnumerable<ContainerPath> rootPaths) {
			return rootPaths.Any(rPath => path.IsSubResourceOf(rPath));
		}

		public static bool IsSubResourceOf(this IResourcePath path, ContainerPath folderPath) {
			// A strict prefix test: '/a/b' is under '/a/', but '/a/' is not under itself. Case is
			// ignored ordinally here, unlike Equals.
			return (path.Value.StartsWith(folderPath.Value, StringComparison.OrdinalIgnoreCase) && (path.Value.Length > folderPath.Value.Length));
		}

		public static ContainerPath SelfOrParent(this ResourcePath path) {
			ContainerPath parentPath;
			// Entries resolve to their containing folder, and containers to a fresh copy of
			// themselves.
			if(!path.IsCollectionPath) {
				parentPath = path.ParentPath();
				if(parentPath == null) {
					parentPath = new ContainerPath("/");
				}
			}
			else {
				parentPath = new ContainerPath(path.Value);
			}

			return parentPath;
		}

		public static ContainerPath ParentPath(this ResourcePath path) {
			var resourcePath = path.Value;
			if(path.IsCollectionPath) {
				// The trailing slash is dropped first so that the last '/' found is the one before
				// the container's own name.
				resourcePath = resourcePath.TrimEnd("/".ToCharArray());
			}

			if(resourcePath.Length == 0) {
				return null;
			}

			// '/docs/a.pdf' cuts at 5 to '/docs' and then gains '/' to become '/docs/'. '/a.pdf'
			// cuts at 0 to empty, and the added slash makes '/'.
			var index = resourcePath.LastIndexOf('/');
			if(index > - 1) {
				resourcePath = resourcePath[..index];
			}

			if(!resourcePath.EndsWith("/", StringComparison.Ordinal)) {
				resourcePath = resourcePath + "/";
			}

			return new ContainerPath(resourcePath);
		}

	}
}
