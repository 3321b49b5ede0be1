/*
 * A named category owning an initially empty list of groups; ToString returns the name, so list
 * controls display it.
 */
using System.Collections.Generic;

namespace ixrinia.RuntimeClient {

    /// <summary>
    /// A category containing groups
    /// </summary>
    public class ExpressionBuilderCategory {

        public ExpressionBuilderCategory(string name) {
            Category = name;
            Groups = new List<ExpressionBuilderGroup>();
        }

        public string Category { get; set; }

        /// <summary>
        /// Has no setter, so callers fill the list created in the constructor.
        /// </summary>
        public List<ExpressionBuilderGroup> Groups { get; }

        public override string ToString() {
            return Category;
        }
    }
}
