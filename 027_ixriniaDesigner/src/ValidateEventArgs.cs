/*
 * Carries one property-validation request: a handler sets Error to reject the value, and IsValid
 * stays true while Error is null or empty.
 */
using System;

namespace ixrinia.Designer
{
    public class ValidateEventArgs : EventArgs
    {
        public ValidateEventArgs(object instance, string propertyName)
        {
            Instance = instance;
            PropertyName = propertyName;
        }

        public object Instance { get; }

        public string PropertyName { get; }

        public string Error { get; set; }

        public bool IsValid => string.IsNullOrEmpty(Error);
    }
}
