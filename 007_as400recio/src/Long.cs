/*
 * Number wrapper whose value is held as an int; longValue and intValue both return that same int.
 */
using System;

namespace as400recio {
	public class Long : Number {
		//
		// Constructors
		//
		public Long(int value) {
			m_value = value;
		}

		public Long(Long src) {
			m_value = src.m_value;
		}

		//
		// Instance methods
		//
		public override CString toString() {
			return toString(m_value);
		}

		/// <summary>
		/// Copies only from another Long and rejects any other type with ArgumentException.
		/// </summary>
		public override Object CopyFrom(Object src) {
			if (src is Long psrc) {
				m_value = psrc.m_value;
			}
			else {
				throw new ArgumentException("src");
			}
			return this;
		}

		public override int intValue() {
			return m_value;
		}
		public int longValue() {
			return m_value;
		}

		//
		// Static methods
		//
		public static CString toString(int value) {
			return new CString(value.ToString ());
		}

		//
		// Properties
		//
		private int m_value;

	}
}
