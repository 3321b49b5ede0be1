using ixrinia.Objects;

namespace ixrinia.Runtime
{
    /// <summary>
    /// Interface providing visitor functions for the different types of lvalue.
    /// See Visitor Design Pattern
    /// </summary>
    public interface LValueVisitor
    {
        /// <summary>
        /// Each lvalue kind has a plain and an indexed overload, so a visitor must handle all six.
        /// </summary>
        void VisitVariable(Variable variable);

        void VisitObject(object theObject, string name);

        void VisitRecord(VRecord record, string elementName);

        void VisitVariable(Variable variable, Index index);

        void VisitObject(object theObject, string name, Index index);

        void VisitRecord(VRecord record, string elementName, Index index);
    }
}
