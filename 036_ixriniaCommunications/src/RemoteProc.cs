#region Using Directives

using System.Collections.Generic;
using System.Linq;

#endregion

namespace ixrinia.Communications {
	/// <summary>
	/// This class represents an list of all the RPC parameters (they are a basic unit 
	/// of communication).
	/// <seealso cref="RPCParameter"/>, <seealso cref="RPCParameterDefinition"/>
	/// </summary>
	public class RPCParameterList : IEnumerable<RPCParameter> {
		#region private data

		private List<RPCParameter> m_Parameters;
		#endregion

		#region constructors

		/* default constructor */
		public RPCParameterList() {
			m_Parameters = new List<RPCParameter>();
		}

		/* construct using an enumerable of parameter definitions - allows Linq queries */
		public RPCParameterList(IEnumerable<RPCParameterDefinition> parameterDefinitions) {
			// Each definition becomes one parameter in enumeration order. That order sets the
			// positions used by the indexer and by equality.
			m_Parameters = new List<RPCParameter>(
				from definition in parameterDefinitions
				select new RPCParameter(definition));
		}
		#endregion

		/// <summary>
		/// Get the number of RPC parameters
		/// </summary>
		public int Count {
			get { return m_Parameters.Count; }
		}
		/// <summary>
		/// Get the total length of the encoded parameters (bytes)
		/// </summary>
		public int ByteLength {
			// The encoded length is the sum of each parameter's InclLen, and an empty list gives
			// 0. For example, parameters of 4 and 10 bytes give 14.
			get { int length = 0;

				foreach (RPCParameter parm in m_Parameters) {
					length += parm.InclLen;
				}
				return length;
			}
		}
		/// <summary>
		/// the indexer for a parameter list
		/// </summary>
		/// <param name="index">index of the parameter to return</param>
		/// <returns>The RPC parameter at the given ordinal position</returns>
		public RPCParameter this[int index] {
			// An index outside 0 to Count-1 throws ArgumentOutOfRangeException.
			get { return m_Parameters[index]; }
		}
		/// <summary>
		/// Add a parameter to the list
		/// </summary>
		/// <param name="pParm">the parameter to add</param>
		public void Add(RPCParameter pParm) {
			m_Parameters.Add(pParm);
		}

		/*
		 * equality/inequality methods
		 */
		public static bool operator ==(RPCParameterList lhs, RPCParameterList rhs) {
			// Two null lists are equal, and a null list never equals a non-null one.
			if (lhs is null) { return rhs is null; }
			if (rhs is null) { return false; }
			if (lhs.Count != rhs.Count) { return false; }

			for (int i = 0; i < lhs.Count; i++) {
				// Parameters are compared position by position on name, length, type and usage, so
				// the same parameters in a different order make the lists unequal. Names are
				// compared case-sensitively.
				if (string.Compare(lhs.m_Parameters[i].Name, rhs.m_Parameters[i].Name) != 0
					|| lhs.m_Parameters[i].ParmLen != rhs.m_Parameters[i].ParmLen
					|| lhs.m_Parameters[i].ParmType != rhs.m_Parameters[i].ParmType
					|| lhs.m_Parameters[i].ParmUsage != rhs.m_Parameters[i].ParmUsage) { return false; }
			}

			return true;
		}
		public static bool operator !=(RPCParameterList lhs, RPCParameterList rhs) {
			return !(lhs == rhs);
		}
		public override bool Equals(object obj) {
			// This rejects null and unrelated types before the cast, so the comparison below
			// always gets a non-null list.
			if (!typeof(RPCParameterList).IsInstanceOfType(obj)) { return false; }
			RPCParameterList rhs = obj as RPCParameterList;
			return (this == rhs);
		}
		public override int GetHashCode() {
			int result = 0;

			// XOR combines the hashes without regard to order, and an empty list hashes to 0.
			foreach (RPCParameter parm in m_Parameters) {
				result ^= parm.GetHashCode();
			}
			
			return result;
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => m_Parameters.GetEnumerator();
		public IEnumerator<RPCParameter> GetEnumerator() => m_Parameters.GetEnumerator();

	}
	/// <summary>
	/// This class represents a remote procedure call
	/// </summary>
	public class RemoteProc {
		#region literals
		public string		LibName;
        public string		Name;
		public string		Alias;
		#endregion

		public List<RPCParameterDefinition> pParmList;
		public int			iReturns;

		/* default constructor */
		public RemoteProc() {
			// A new procedure starts with an empty parameter list and no return values.
			iReturns = 0;
			pParmList = new List<RPCParameterDefinition>();
		}

        public override bool Equals(object rhs) {
			if (rhs is null || GetType() != rhs.GetType()) { return false; }
			RemoteProc object_RemoteProc = (RemoteProc)rhs;
            if (iReturns != object_RemoteProc.iReturns) { return false; }
            if (pParmList != object_RemoteProc.pParmList) { return false; }
            if (LibName != object_RemoteProc.LibName) { return false; }
            if (Name != object_RemoteProc.Name) { return false; }
            if (Alias != object_RemoteProc.Alias) { return false; }
            return true;
        }
        public override int GetHashCode() {
			iReturns.GetHashCode();
			pParmList.GetHashCode();
			LibName?.GetHashCode();
			Name?.GetHashCode();
			return Alias?.GetHashCode() ?? 0;
        }
    }
}
