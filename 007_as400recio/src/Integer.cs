/*
 * Wraps an int as a Number and supplies static helpers that turn int, long and bool values into
 * decimal CStrings.
 */
using System;

namespace as400recio {
	public class Integer : Number {
		//
		// Constructors
		//
		public Integer(int value) {
			m_value = value;
		}

		/// <summary>
		/// Text that int.TryParse rejects, such as 12a, leaves the value at 0 rather than throwing.
		/// </summary>
		public Integer(CString value) {
			if (int.TryParse(value.c_str (), out var value_int)) {
				m_value = value_int;
			}
		}

		public Integer(Integer src) {
			m_value = src.m_value;
		}

		private Integer CopyFrom(Integer rValue) {
			m_value = rValue.m_value;
			return this;
		}
		//
		// Instance methods
		//
		public override Object CopyFrom(Object src) {
			// Only another Integer can be copied; any other type raises ArgumentException.
			if (src is Integer psrc) {
				CopyFrom(psrc);
			}
			else {
				throw new ArgumentException("src");
			}
			return this;
		}
		public override CString toString() {
			return new CString(toString(m_value));
		}
		public override int intValue() {
			return m_value;
		}
		public short    shortValue() {
			// Keeps only the low 16 bits, so 70000 becomes 4464.
			return (short) (m_value);
		}

		//
		// Static methods
		//
		public static CString toString(int value) {
			return new CString(value.ToString ());
		}
		public static CString toString(long value) {
			return new CString(value.ToString ());
		}
		/// <summary>
		/// true becomes 1 and false becomes 0.
		/// </summary>
		public static CString toString(bool value) {
			return new CString(value ? "1" : "0");
		}

		//
		// Properties
		//
		private int m_value;
	}
}
