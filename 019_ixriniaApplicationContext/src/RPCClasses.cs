/*
 * Two data holders for a remote procedure call: a parameter, with direction constants, raw bytes
 * and runtime value slots, and a procedure record that owns a list of such parameters. Procedures
 * compare equal when their return count, their parameter lists (using the list type's == operator)
 * and all three names match.
 */
using System;

namespace ixrinia.ApplicationContext
{
    public class RPCParameter
    {
        public const int PRM_INPUT = 1;
        public const int PRM_OUTPUT = 2;
        /// <summary>
        /// Numerically this is the bitwise OR of PRM_INPUT and PRM_OUTPUT (1 | 2 = 3).
        /// </summary>
        public const int PRM_INOUT = 3;

        public string Name;

        public int InclLen;
        public UInt16 Code;
        public int ParmType;
        public UInt16 ParmUsage;
        public byte[] ParmVal;
        public Objects.Value Val;
        public Runtime.LValue lv;
        private int m_ParmLen;

        /// <summary>
        /// Name, Val and lv are not set here and stay null until assigned.
        /// </summary>
        public RPCParameter()
        {
            Code = 0;
            ParmVal = null;
            m_ParmLen = 0;
            InclLen = 0;
            ParmType = 0;
            ParmUsage = 0;
        }

        public int ParmLen
        {
            get { return (m_ParmLen); }
            set { m_ParmLen = value; }
        }
    }

    public class RemoteProc
    {
        public String LibName;
        public String Name;
        public String Alias;
        public RPCParameterList pParmList;
        public int iReturns;

        /// <summary>
        /// The list is created up front so pParmList is non-null after construction; GetHashCode
        /// calls a method on it without a null check.
        /// </summary>
        public RemoteProc()
        {
            iReturns = 0;
            pParmList = new RPCParameterList();
        }

        public override bool Equals(object rhs)
        {
            // Comparing exact runtime types means an instance of a derived class never equals a
            // plain RemoteProc, even with identical fields.
            if (rhs == null || GetType() != rhs.GetType())
            {
                return (false);
            }

            RemoteProc rhsp = (RemoteProc)rhs;

            if(
                iReturns != rhsp.iReturns ||
                !(pParmList == rhsp.pParmList) ||
                LibName != rhsp.LibName ||
                Name != rhsp.Name ||
                Alias != rhsp.Alias
            )
            {
                return false;
            }

            return (true);
        }

        /// <summary>
        /// Only Alias determines the hash; the other calls have no effect on the result.
        /// </summary>
        public override int GetHashCode()
        {
            iReturns.GetHashCode();
            pParmList.GetHashCode();
            LibName?.GetHashCode();
            Name?.GetHashCode();

            // A null Alias hashes to 0. Equal procedures always share a hash, because Equals also
            // requires equal Alias strings.
            return Alias?.GetHashCode() ?? 0;
        }
    }

}
