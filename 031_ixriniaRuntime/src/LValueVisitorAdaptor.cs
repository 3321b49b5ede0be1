/*
 * Base visitor that forwards only the variable and object visits without an index to optional
 * delegates; record visits and every indexed visit do nothing unless a subclass overrides them.
 */
using ixrinia.Objects;

namespace ixrinia.Runtime
{
	public class LValueVisitorAdaptor : LValueVisitor
	{
		private VariableSetHandler m_VisitVariable;
		private ObjectSetHandler m_VisitObject;

		public VariableSetHandler VisitVariableCallback
		{
			get => m_VisitVariable;
			set => m_VisitVariable = value;
		}

		public ObjectSetHandler VisitObjectCallback
		{
			get => m_VisitObject;
			set => m_VisitObject = value;
		}

		public virtual void VisitVariable(Variable variable)
		{
			// The delegate's index argument is always null here, because LValue calls this
			// overload only when no index is set.
			m_VisitVariable?.Invoke(variable, null);
		}

		public virtual void VisitObject(object obj, string name)
		{
			m_VisitObject?.Invoke(obj ,name);
		}

		public virtual void VisitRecord(VRecord pRecord, string elementName)
		{
		}

		public virtual void VisitVariable(Variable variable, Index index)
		{
		}

		public virtual void VisitObject(object obj, string name, Index index)
		{
		}

		public virtual void VisitRecord(VRecord pRecord, string elementName, Index index)
		{
		}
	}
}
