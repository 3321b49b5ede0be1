/*
 * Abstract base for numeric wrappers, each of which must report its value as an int.
 */
namespace as400recio {

	public abstract class Number : Object {
		protected Number() {
		}
		protected Number(Number src) : base(src) {
		}

		public abstract int intValue();
	}
}
