/*
 * Carries a name to validate; Accepted starts true, so a handler rejects by setting it false.
 */
using System;

namespace ixrinia.Utilities {
    public class NameValidationArgs : EventArgs {
        public NameValidationArgs( string name ) {
            this.Name = name;
            this.Accepted = true;
        }

        public string Name { get; private set; }
        public bool Accepted { get; set; }
    }
}
