using System.Collections.Generic;

namespace ixrinia.RuntimeClient {

    /// <summary>
    /// Comparer to sort list of ExpressionBuilderItems by name (Text property)
    /// </summary>
    public class ExpressionBuilderItemComparerByName : IComparer<ExpressionBuilderItem> {
        /// <summary>
        /// Ordinal comparison is case-sensitive and culture-independent, so "Z" sorts before "a".
        /// Null Text sorts first.
        /// </summary>
        public int Compare(ExpressionBuilderItem x, ExpressionBuilderItem y) {
            return string.CompareOrdinal(x.Text, y.Text);
        }
    }
}
