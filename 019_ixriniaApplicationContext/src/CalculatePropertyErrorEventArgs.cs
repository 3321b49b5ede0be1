using System;
using ixrinia.Fields;
using ixrinia.Objects;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// Parameters for a error failure
    /// </summary>
    public class CalculatePropertyErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the screen.
        /// </summary>
        /// <value>The screen.</value>
        public IScreen Screen { get; }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public object Instance { get; }

        /// <summary>
        /// Gets the property meta info.
        /// </summary>
        /// <value>The property meta info.</value>
        public PropertyMetaInfo PropertyMetaInfo { get; }

        /// <summary>
        /// Gets the exception.
        /// </summary>
        /// <value>The exception.</value>
        public Exception Exception { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalculatePropertyErrorEventArgs"/> class.
        /// </summary>
        /// <param name="screen">The screen.</param>
        /// <param name="instance">The instance.</param>
        /// <param name="propertyMetaInfo">The property meta info.</param>
        /// <param name="exception">The exception.</param>
        public CalculatePropertyErrorEventArgs(IScreen screen, object instance, PropertyMetaInfo propertyMetaInfo, Exception exception)
        {
            // Carries the screen, the target object and the metadata of the property whose
            // calculation failed, together with the exception, so handlers can see where the error
            // happened.
            Screen = screen;
            Instance = instance;
            PropertyMetaInfo = propertyMetaInfo;
            Exception = exception;
        }
    }
}
