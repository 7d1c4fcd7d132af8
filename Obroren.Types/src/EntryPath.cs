/*
 * A path whose regulated value must not end with '/'; the base constructor enforces this.
 */
using System.Collections.Immutable;

namespace Obroren.Types {
	public class EntryPath : ResourcePath {
		public EntryPath(string value) : base(value, false) {
		}
	}
}
