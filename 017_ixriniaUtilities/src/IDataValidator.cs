using System.Collections.Generic;

namespace ixrinia.Utilities;

//Provides an interface to validate an object and provide errors meaningful for the user.
public interface IDataValidator
{
    /// <summary>
    /// A mapping between the field in question and an error message that explains why it's not valid.
    /// </summary>
    IDictionary<string, string> Errors { get; }

    /// <summary>
    /// Returns whether the object is valid, with Errors filled in for each failing field.
    /// </summary>
    bool Validate();

    /// <summary>
    /// Event indicating that validation occurred (Validate was called) and errors were raised.
    /// </summary>
    event EventHandler<ValidationArgs> ValidationOccurred;
}
