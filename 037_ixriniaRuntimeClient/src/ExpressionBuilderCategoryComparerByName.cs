using System.Collections.Generic;

namespace ixrinia.RuntimeClient {

    /// <summary>
    /// Comparer to sort list of ExpressionBuilderCategory by name (Category property)
    /// </summary>
    public class ExpressionBuilderCategoryComparerByName : IComparer<ExpressionBuilderCategory> {
        /// <summary>
        /// This uses ordinal, case-sensitive ordering. A null Category sorts before any name.
        /// </summary>
        public int Compare(ExpressionBuilderCategory x, ExpressionBuilderCategory y) {
            return string.CompareOrdinal(x.Category, y.Category);
        }
    }
}
