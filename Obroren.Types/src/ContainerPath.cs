/*
 * A path whose regulated value must end with '/'; the base constructor enforces this.
 */
using System.Collections.Immutable;

namespace Obroren.Types {
	public class ContainerPath : ResourcePath {
		public ContainerPath(string value) : base(value, true) {
		}
	}
}
