/*
 * Value type describing an argument by its name, a numeric type code and whether it is passed by
 * reference. Two arguments are equal only when all three match, with names compared ordinally and
 * case-sensitively.
 */
namespace ixrinia.ApplicationContext
{
	public struct Argument
	{
		public Argument(string name, int type, bool byRef)
		{
			m_Name = name;
			m_Type = type;
			m_ByRef = byRef;
		}

		public string Name => m_Name;
		public int Type => m_Type;
		public bool ByRef => m_ByRef;

		public static bool operator ==(Argument source, Argument a)
		{
			if ((source.m_Name != a.m_Name) || (source.m_Type != a.m_Type) || (source.m_ByRef != a.m_ByRef))
			{
				return false;
			}
			return true;
		}
		public static bool operator !=(Argument source, Argument a)
		{
			return !(source == a);
		}

		#region system overrides
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			// Null and boxed values of any other type are never equal to an Argument.
			if (!(obj is Argument))
			{
				return false;
			}
			Argument a = (Argument)obj;
			return (this == a);
		}
		#endregion

		#region privates
		private string m_Name;
		private int m_Type;
		private bool m_ByRef;
		#endregion
	}
}
