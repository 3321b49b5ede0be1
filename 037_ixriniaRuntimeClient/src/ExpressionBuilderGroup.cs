/*
 * A named group owning an initially empty list of items; ToString returns the name, so list
 * controls display it.
 */
using System.Collections.Generic;

namespace ixrinia.RuntimeClient {

    /// <summary>
    /// A group (Text) containing items
    /// </summary>
    public class ExpressionBuilderGroup {

        public ExpressionBuilderGroup(string name) {
            Group = name;
            Items = new List<ExpressionBuilderItem>();
        }

        public string Group { get; set; }

        /// <summary>
        /// Has no setter, so callers fill the list created in the constructor.
        /// </summary>
        public List<ExpressionBuilderItem> Items { get; }

        public override string ToString() {
            return Group;
        }
    }
}
