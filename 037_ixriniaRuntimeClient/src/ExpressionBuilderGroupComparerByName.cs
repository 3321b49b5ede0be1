using System.Collections.Generic;

namespace ixrinia.RuntimeClient {

    /// <summary>
    /// Comparer to sort list of ExpressionBuilderGroups by name (Group property)
    /// </summary>
    public class ExpressionBuilderGroupComparerByName : IComparer<ExpressionBuilderGroup> {
        /// <summary>
        /// This uses ordinal, case-sensitive ordering. A null Group sorts before any name.
        /// </summary>
        public int Compare(ExpressionBuilderGroup x, ExpressionBuilderGroup y) {
            return string.CompareOrdinal(x.Group, y.Group);
        }
    }
}
