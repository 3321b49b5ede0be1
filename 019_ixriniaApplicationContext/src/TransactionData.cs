using System.Collections.Generic;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// The values of one transaction run: the inputs given to it, the outputs it read from the
    /// host, and optionally the path to take at each step (step name, path name), in order.
    /// Values are kept in the order their names were first set; setting a name again replaces
    /// its value.
    /// </summary>
    public class TransactionData
    {
        private readonly List<KeyValuePair<string, string>> m_Inputs = new List<KeyValuePair<string, string>>();
        private readonly List<KeyValuePair<string, string>> m_Outputs = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// The name of the transaction played.
        /// </summary>
        public string Transaction { get; set; }

        public IEnumerable<KeyValuePair<string, string>> Inputs => m_Inputs;

        public IEnumerable<KeyValuePair<string, string>> Outputs => m_Outputs;

        /// <summary>
        /// The path chosen at each step, as (step name, path name).
        /// </summary>
        public List<KeyValuePair<string, string>> Steps { get; } = new List<KeyValuePair<string, string>>();

        public void SetInputValue(string name, string value) => Set(m_Inputs, name, value);

        public void SetOutputValue(string name, string value) => Set(m_Outputs, name, value);

        /// <summary>
        /// The input of that name, or an empty string when none was set.
        /// </summary>
        public string InputValue(string name) => Get(m_Inputs, name);

        /// <summary>
        /// The output of that name, or an empty string when none was read.
        /// </summary>
        public string OutputValue(string name) => Get(m_Outputs, name);

        private static void Set(List<KeyValuePair<string, string>> values, string name, string value)
        {
            int index = values.FindIndex(pair => pair.Key == name);
            if (index >= 0)
                values[index] = new KeyValuePair<string, string>(name, value);
            else
                values.Add(new KeyValuePair<string, string>(name, value));
        }

        private static string Get(List<KeyValuePair<string, string>> values, string name)
        {
            int index = values.FindIndex(pair => pair.Key == name);
            return index >= 0 ? values[index].Value ?? string.Empty : string.Empty;
        }
    }
}
