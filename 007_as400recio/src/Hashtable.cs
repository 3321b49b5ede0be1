using System;
using System.Collections.Generic;

namespace as400recio {
	/// <summary>
	/// Sorted dictionary keyed by CString; disposing the table disposes every non-null value but
	/// leaves the entries in place.
	/// </summary>
	public class Hashtable : SortedDictionary<CString, CObject>, System.IDisposable {
		public virtual void   Dispose() {
			foreach (var pair in this) {
				var value = pair.Value;
				if (value != null) {
					value.Dispose();
				}
			}
		}
		//
		// Constructors
		//
		public Hashtable() {
		}
		//
		// Instance methods
		//


		/// <summary>
		/// Maps the specified key to the specified value
		/// </summary>
		/// <param name="str">
		/// The key
		/// </param>
		/// <param name="pObj">
		/// The value
		/// </param>
		/// <returns>
		/// </returns>
		public void   put(CString str, CObject pObj) {
			base[str] = pObj;
		}

		/// <summary>
		/// Maps the specified key to the specified value
		/// </summary>
		/// <param name="key">
		/// The key
		/// </param>
		/// <param name="pObj">
		/// The value
		/// </param>
		/// <returns>
		/// </returns>
		public void   put(Object key, CObject pObj) {
			// Object keys are stored under the decimal text of their hashCode(), so two keys with
			// the same hash code share one slot and the later put overwrites the earlier.
			CString hashCodeAsCString = as400recio.Integer.toString(key.hashCode());
			this.put(new CString(hashCodeAsCString), pObj);
		}
		public new CObject    get(CString str) {
			if (TryGetValue(str, out var obj)) {
				return obj;
			} else {
				return null;
			}
		}

		public CObject   get(Object pKey) {
			// Lookup uses the same hash-code text as put(Object, ...), so it only finds entries
			// stored through that overload or under an identical CString.
			CString keyAsCString = new CString(Integer.toString(pKey.hashCode()));


			return this.get(new CString(keyAsCString));
		}
		public int     size() {
			return Count;
		}
		public void clear() {
			Clear();
		}
		public bool     contains(Object obj)
		{
			foreach (var pair in this) {
				// Matches by value, not key, so this is a linear scan over every entry.
				if (object.Equals(pair.Value, obj)) {
					return true;
				}
			}

			return false;
		}
		public bool containsKey(CString key) {
			return ContainsKey(key);
		}
		public CObject remove(CString key) {
			// The value is read before removal so it can be returned; a missing key yields null.
			var pObj = this.get(new CString(key));
			Remove(key);

			return pObj;
		}
		public bool isEmpty() {
			return (Count == 0);
		}
	}
}
