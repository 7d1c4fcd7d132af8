using Newtonsoft.Json;
using System;
using System.IO;
using System.Text.Json.Serialization;

namespace Obroren.Types {
	/// <summary>
	/// Represents the path of an entry / collection (folder)
	/// </summary>
	[Serializable]
	[System.Text.Json.Serialization.JsonConverter(typeof(Dotnet_ResourcePathJsonConverter))]
	[Newtonsoft.Json.JsonConverter(typeof(NewtonSoft_StringJsonConverter<ResourcePath>))]
	public abstract class ResourcePath: IResourcePath, IEquatable<string> {
		/// <summary>
		/// Holds a regulated path: leading '/', no doubled slashes, no trailing dots.
		/// </summary>
		string _path;

		/// <summary>
		/// Ctor: to create new Path - Some characters are invalid
		/// </summary>
		/// <param name="value">The Path value </param>
		public ResourcePath(string value, bool collectionPath) {
			// Regulated before the slash checks. On Windows, 'docs\a\' becomes '/docs/a/' first.
			_path = RegulatePath(value);

			// Only the trailing slash tells a folder from a document: '/docs/' versus '/docs'.
			if(collectionPath && !_path.EndsWith("/", StringComparison.Ordinal)) {
				throw new ArgumentOutOfRangeException("value", "Container paths and must end with / character");
			}

			if(!collectionPath && _path.EndsWith("/", StringComparison.Ordinal)) {
				throw new ArgumentOutOfRangeException("value", "Entry path and cannot end with / character");
			}
		}

		/// <summary>
		/// Converts to string via ToString()
		/// </summary>
		/// <returns>String value of the Path.</returns>
		public override string ToString() {
			return _path ?? string.Empty;
		}

		/// <summary>
		/// Gets or set collection path attribute
		/// </summary>
		public string Value {
			get{ 
				return _path ?? string.Empty;
			}
			set{ 
				 // The setter regulates but does not recheck the trailing slash, so the value can
				 // gain or lose it after construction.
				 _path = RegulatePath(value);
			}
		}

		string IResourcePath.Value {
			get {
				return _path ?? string.Empty;
			}
			set {
				_path = RegulatePath(value);
			}
		}

        /// <summary>
		/// Gets whether this is a collection path or not.
		/// This looks for the / at the end
		/// </summary>
		bool IResourcePath.IsCollectionPath => this.IsCollectionPath;

		/// <summary>
		/// Gets whether this is a collection path or not.
		/// This looks for the / at the end
		/// </summary>
		public bool IsCollectionPath => Value.EndsWith('/'.ToString(),StringComparison.Ordinal);

		/// <summary>
		/// Gets whether this path is a root path or not
		/// </summary>
		public bool IsRoot => Value.Equals('/'.ToString(), StringComparison.Ordinal);

        /// <summary>
        /// Gets whether this path is a root path or not
        /// </summary>
        bool IResourcePath.IsRoot => Value.Equals('/'.ToString(), StringComparison.Ordinal);

        /// <summary>
        /// Gets the resource name portion of the path. For example: name portion of:
        /// /something/test.pdf is 'test.pdf'
        /// /something/test/ is 'test'
        /// / is empty
        /// </summary>
        public string ResourceName {
			get {
				if(string.IsNullOrEmpty(_path)) {
					return string.Empty;
				}

				// Trailing slashes are stripped so the last segment can be found. The root '/'
				// becomes empty.
				string path = IsCollectionPath ? _path.TrimEnd("/".ToCharArray()) : _path;

				if(path.Length == 0) {
					return string.Empty;
				}

				int lastSepIndex = path.LastIndexOf('/');

				if(lastSepIndex > -1 ) {
					// Text after the last slash: '/something/test/' gives 'test'.
					return path[(lastSepIndex + 1)..];
				}

				return path;
			}
		}

		/// <summary>
		/// Returns the resource name as above. 
		/// </summary>
		string IResourcePath.ResourceName {
			get {
				return ResourceName;
			}
		}

		/// <summary>
		/// Regulates given path. Operations done by this method include.
		/// - replacing Windows style directory separators with /
		/// - trimming
		/// - collapsing multiple slashes
		/// - removing trailing dots
		/// - ensuring a leading /
		/// </summary>
		/// <param name="path">The string to process</param>
		/// <returns>Regulated path.</returns>
		public static string RegulatePath(string path) {
			// Steps run in order: separators, trim, slash collapse, dot removal, leading slash. On
			// Windows ' a\b.. ' becomes '/a/b'. Only the platform's separator is replaced, so on
			// Linux backslashes stay.
			if(path == null) {
				throw new ArgumentNullException("path");
			}

			// If there is a Windows style directory separator, change it to Linux style.
			path = path.Replace(Path.DirectorySeparatorChar, '/');

			// Trim the string
			path = path.Trim();

			// remove multiple slashes
			while(path.IndexOf("//", StringComparison.Ordinal) > -1) {
				// Replace does one non-overlapping pass, so 'a///b' becomes 'a//b' first. The loop
				// repeats until a single slash is left.
				path = path.Replace("//", '/'.ToString());
			}

			// Removes trailing dots.
			while(path.EndsWith(".", StringComparison.Ordinal)) {
				// Dots go after slashes are collapsed. '/docs/..' becomes '/docs/' and so reads as
				// a folder path.
				path = path.TrimEnd('.');
			}

			// An empty or all-whitespace input ends up as '/'.
			if(!path.StartsWith('/'.ToString(), StringComparison.Ordinal)) {
				path = '/'.ToString() + path;
			}

			return path;
		}

		/// <summary>
		/// Compares to the given path
		/// </summary>
		/// <param name="other">The Path to compare with.</param>
		/// <returns>True if same case insensitive else false</returns>
		bool IEquatable<string>.Equals(string other) {
			if(other == null) {
				return false;
			}
			// Culture-sensitive and case-insensitive, unlike the ordinal checks used elsewhere.
			return (string.Compare(this.Value, other, StringComparison.CurrentCultureIgnoreCase) == 0);
		}

		/// <summary>
		/// Compares equality of this path to another one
		/// </summary>
		/// <param name="other">The other path</param>
		/// <returns>True if equal, else false.</returns>
		public override bool Equals(object obj) {
			if (obj == null) {
				return false;
			}

			// Paths compare by text, so '/docs/' equals '/DOCS/'. Strings are not regulated first,
			// so 'docs/' does not equal '/docs/'.
			if ((obj is ResourcePath) || (obj is ContainerPath) || (obj is EntryPath)) {
				return (string.Compare(Value, ((ResourcePath)obj).Value,
					StringComparison.CurrentCultureIgnoreCase) == 0);
			}
			var objStr = obj as string;
			if (objStr != null) {
				return (string.Compare(Value, objStr, StringComparison.CurrentCultureIgnoreCase) == 0);
			}
			return false;
		}

		/// <summary>
		/// != operator overload
		/// </summary>
		/// <param name="obj1">Left</param>
		/// <param name="obj2">Right</param>
		/// <returns>Not the Operator</returns>
		public static bool operator !=(ResourcePath obj1, object obj2) {
			if((object)obj1 == null) {
				// A null left side equals only a null right side.
				return (obj2 != null);
			}
			else {
				return !obj1.Equals(obj2);
			}
		}

		/// <summary>
		/// == operator overload
		/// </summary>
		/// <param name="obj1">Left</param>
		/// <param name="obj2">Right</param>
		/// <returns>Equals operator</returns>
		public static bool operator ==(ResourcePath obj1, object obj2) {
			if((object)obj1 == null) {
				return (obj2 == null);
			}
			else {
				return obj1.Equals(obj2);
			}
		}

		/// <summary>
		/// Get a hashcode for this object
		/// </summary>
		/// <returns>Hashcode as int</returns>
		public override int GetHashCode() {
			return StringComparer.CurrentCultureIgnoreCase.GetHashCode(Value);
		}

        /// <summary>
        /// Creates a resource path depending on its value eg if value has a / ending then a container path is created else an entry path is created
        /// </summary>
        /// <param name="path">The path</param>
        /// <returns>Created resource path - EntryPath or ContainerPath /></returns>
        public static ResourcePath Create(string path) {
			// The type is chosen from the regulated string. A null path throws here.
			if(!RegulatePath(path).EndsWith("/", StringComparison.Ordinal)) {
				return new EntryPath(path);
			}
			return new ContainerPath(path);
		}
	}
}
