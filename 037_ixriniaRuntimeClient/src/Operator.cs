namespace ixrinia.RuntimeClient {

    /// <summary>
    /// An operator offered by the expression builder
    /// </summary>
    public class Operator {

        /// <summary>
        /// Text is both the displayed label and the inserted text.
        /// </summary>
        public Operator(string text) {
            Text = text;
        }

        public string Text { get; }
    }
}
