using System;
using System.Collections.Generic;
using System.Linq;

namespace ixrinia.Utilities // Alias to ixrinia.Utilities.
{
    public class ValidationArgs : EventArgs
    {
        public IDictionary<string, string> Errors { get; }

        public ValidationArgs(IDictionary<string, string> errors)
        {
            // Errors stays null when errors is null or its enumeration throws, so consumers must
            // accept a null dictionary. Later changes to the caller's dictionary are not seen
            // here.
            try
            {
                // We are indirectly copying the errors here to ensure that the parameter 
                // IDictionary does not have a funky GetEnumerator implementation and to
                // avoid having out of order errors perpetuate throughout the system.
                // If the errors object that was passed in is installed correctly and
                // does not throw exceptions during enumeration, then the "Errors"
                // Dictionary created below is a copy of the errors.
                Errors = errors.ToDictionary(entry => entry.Key, entry => entry.Value);
            }
            catch (Exception)
            {
                // do not freak out, just mindful of the semantics of the system which
                // can handle and ignore a null or empty errors dictionary just fine.
            }
        }
    }
}
