/*
 * Event data carrying a name and an untyped value, both fixed at construction and read-only
 * afterwards.
 */
using System;

namespace ixrinia.ApplicationContext
{
    public class ExternalEventArgs : EventArgs
    {
        public ExternalEventArgs(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }
}
