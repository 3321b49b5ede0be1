/*
 * Declares the calls an LValue target makes from Visit: one overload without an index and one with
 * an index for each kind of target.
 */
using ixrinia.Objects;

namespace ixrinia.Runtime
{
	/// <summary>
	/// Interface declaration for a LValue visitor.
	/// </summary>
	public interface LValueVisitor
	{
		void VisitVariable(Variable variable);

		void VisitVariable(Variable variable, Index index);

		void VisitObject(object obj, string name);

		void VisitObject(object obj, string name, Index index);

		void VisitRecord(VRecord record, string elementName);

		void VisitRecord(VRecord record, string elementName, Index index);
	}
}
