/*
 * Base wrapper that gives each instance an integer identity from a shared counter, optionally
 * around another CObject. Equality, GetHashCode and isNull all use that identity. Dispose returns
 * the identity to a free list, so the next constructed object reuses it before the counter grows.
 */
using System;
using System.Collections.Generic;

namespace as400recio {
	public class Object : CObject {

		/// <summary>
		/// The shared null instance takes identity 0 through the private constructor without
		/// advancing the counter, and isNull tests for that 0.
		/// </summary>
		public static Object @null = new Object(0);
		//
		// Constructors
		//
		public Object() {
			pWrappedCOb = null;
			hashCode_ = getNextHashCode();
		}
		public Object(Object pCOb) {
			pWrappedCOb = pCOb;
			hashCode_ = getNextHashCode();
		}

		//
		// Instance methods
		//
		public override void Dispose()
		{
			// Frees the identity before disposing the wrapped object; the Contains check keeps a
			// number from being listed twice.
			freeHashCode(hashCode_);
			pWrappedCOb?.Dispose();
			base.Dispose ();
		}
		public virtual Object CopyFrom(Object src) {
			throw new NotImplementedException();
		}
		public virtual int hashCode() {
			return hashCode_;
		}
		public virtual Object clone() {
			throw new NotImplementedException();
		}
		public virtual CString getClassName() {
			return new CString(GetType().AssemblyQualifiedName);
		}

		public CObject getCObject() {
			return pWrappedCOb;
		}
		public bool isNull() {
			return (hashCode_ == 0);
		}
		public static bool operator==(Object lhs, Object rhs) {
			if ((ReferenceEquals(lhs, null) && !ReferenceEquals(rhs, null)) || (!ReferenceEquals(lhs, null) && ReferenceEquals(rhs, null))) {
				return false;
			}
			if (ReferenceEquals(lhs, rhs)) {
				return true;
			}
			// Distinct references compare equal only when their identities match. Since freed
			// identities are reused, a disposed object equals the later object that is given its
			// number.
			return (lhs.hashCode_ == rhs.hashCode());
		}
		public static bool operator !=(Object lhs, Object rhs) {
			 return !(lhs == rhs);
		}

		public virtual CString toString() {
			if (pWrappedCOb is CString psCob) {
				return psCob;
			}
			else {
				// Anything other than a wrapped CString is described by its identity and its
				// assembly-qualified type name.
				return new CString(new CString("Object with hashcode ") + Integer.toString(hashCode_) + (new CString(" is instance of ") + getClassName()));
			}
		}

		//
		// Static methods
		//


		private static void freeHashCode(int hashCode) {
			System.Collections.Generic.LinkedList<int> freedhashCodes = freedHashCodes();
			if (!freedhashCodes.Contains(hashCode)) {
				freedhashCodes.AddLast(hashCode);
			}
		}
		
		private static readonly System.Collections.Generic.LinkedList<int> freedHashCodes_hashCodes_ = new LinkedList<int>();

		private static System.Collections.Generic.LinkedList<int> freedHashCodes() {
			return freedHashCodes_hashCodes_;
		}
		private static int nextHashCode = 0;
		private static Monitor m_Monitor = new Monitor();

		/// <summary>
		/// Freed numbers come back oldest first; otherwise the counter is pre-incremented, so the
		/// first fresh identity is 1. Example: with 3 on the free list, the next object gets 3.
		/// </summary>
		private static int getNextHashCode() {
			LinkedList<int> pFreedHashCode = freedHashCodes();
			if (pFreedHashCode.Count > 0) {
				int value = pFreedHashCode.First.Value;
				pFreedHashCode.RemoveFirst();
				return value;
			}
			else {
				nextHashCode++;
				return nextHashCode;
			}
		}
		//
		// Properties
		//
		private readonly int    hashCode_;
		private readonly CObject    pWrappedCOb = null;

		public override bool Equals(object obj) {
			if (!(obj is Object pObj)) {
				return false;
			}
			return (this == pObj);
		}
		public override int GetHashCode() {
			return hashCode_;
		}
		private Object(int hashCode)
		{
			pWrappedCOb = null;
			hashCode_ = hashCode;
		}
	}
}
