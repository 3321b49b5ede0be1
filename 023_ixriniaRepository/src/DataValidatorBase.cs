/*
 * Runs validation in a fixed order: Validate clears Errors, lets the subclass record messages in
 * InnerValidate, raises ValidationOccurred with the errors, and returns true only when none were
 * recorded.
 */
using System;
using System.Collections.Generic;
using ixrinia.Utilities;

namespace ixrinia.Repository
{
    public abstract class DataValidatorBase : IDataValidator
    {
        public virtual IDictionary<string, string> Errors { get; } = new Dictionary<string, string>();

        protected abstract void InnerValidate();

        public bool Validate()
        {
            Errors.Clear();
            InnerValidate();
            OnValidationOccurred();
            return Errors.Count == 0;
        }

        public virtual event EventHandler<ValidationArgs> ValidationOccurred;

        protected virtual void OnValidationOccurred()
        {
            // Copying the handler first avoids a null call if the last subscriber leaves between
            // the check and the call.
            var handler = ValidationOccurred;
            if (handler != null)
            {
                handler(this, new ValidationArgs(Errors));
            }
        }
    }
}
