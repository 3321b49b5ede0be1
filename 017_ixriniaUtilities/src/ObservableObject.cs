namespace ixrinia.Utilities
{
    using System;
    using System.Linq.Expressions;

    /// <summary>
    /// Base class for observable objects wrapping an instance of type <typeparamref name="TModel"/>.
    /// </summary>
    /// <typeparam name="TModel">The type of the model being wrapped. Must be a reference type.</typeparam>
    public class ObservableObject<TModel> : ObservableObject
            where TModel : class  // Must be a reference type here
    {
        /// <summary>
        /// The model is held by reference and changed in place by SetProperty, so callers that
        /// share the same model instance see those changes.
        /// </summary>
        private TModel m_Model;

        /// <summary>
        /// Gets or sets the model wrapped by this instance.
        /// </summary>
        /// <value>The model wrapped by this instance.</value>
        /// <remarks>This method raises the <see cref="ObservableObject.PropertyChanged"/> event.</remarks>
        protected virtual TModel Model
        {
            get { return m_Model; }
            set
            {
                m_Model = value;
                // An empty property name tells PropertyChanged listeners that every property may
                // have changed, since the whole model was replaced.
                OnPropertyChanged(string.Empty);    // Indicate that all the properties have changed
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObservableObject{TModel}"/> class for the
        /// specified model.
        /// </summary>
        /// <param name="model">The model.</param>
        protected ObservableObject(TModel model)
        {
            // The field is set directly so that building the object raises no PropertyChanged
            // before anyone can subscribe.
            m_Model = model;
        }

        /// <summary>
        /// Sets the value of a property defined in <typeparamref name="TModel"/>.
        /// </summary>
        /// <typeparam name="TValue">The type of the property.</typeparam>
        /// <param name="propertyExpression">A lambda expression that maps to the property stored in the model.</param>
        /// <param name="value">The new value for the property.</param>
        /// <param name="propertyNames">An optional list of additional properties affected by this property's changed value
        /// that can be observed via the <see cref="ObservableObject.PropertyChanged"/> event.</param>
        /// <remarks>This method raises the <see cref="ObservableObject.PropertyChanged"/> event.</remarks>
        protected virtual void SetProperty<TValue>(Expression<Func<TModel, TValue>> propertyExpression,
                                                   TValue value, params string[] propertyNames)
        {
            // Passing null means no callback, while the property names still go through to the
            // full overload.
            SetProperty(propertyExpression, value, null, propertyNames);
        }

        /// <summary>
        /// Sets the value of a property defined in <typeparamref name="TModel"/>.
        /// </summary>
        /// <typeparam name="TValue">The type of the property.</typeparam>
        /// <param name="propertyExpression">A lambda expression that maps to the property stored in the model.</param>
        /// <param name="value">The new value for the property.</param>
        /// <param name="onChanged">An optional method that gets called when the value of the property has changed.</param>
        /// <param name="propertyNames">An optional list of additional properties affected by this property's changed value
        /// that can be observed via the <see cref="ObservableObject.PropertyChanged"/> event.</param>
        /// <remarks>This method raises the <see cref="ObservableObject.PropertyChanged"/> event.</remarks>
        protected virtual void SetProperty<TValue>(Expression<Func<TModel, TValue>> propertyExpression, TValue value,
                                                   Action onChanged, params string[] propertyNames)
        {
            // Model is read through the property, so an override of Model decides which instance
            // is updated.
            SetProperty(Model, propertyExpression, value, onChanged, propertyNames);
        }
    }
}
