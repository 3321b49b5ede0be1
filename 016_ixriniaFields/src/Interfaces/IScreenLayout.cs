namespace ixrinia.Fields.Interfaces
{
    using System.Drawing;

    /// <summary>
    /// A delegate to be called to propagate property changes from layout back to the screen's property bag.
    /// </summary>
    public delegate void NotifyPropertyChangedDelegate(string propertyName);

    public interface IScreenLayout
    {
        /// <summary>
        /// Every layout has a padding to include some space between the screen / window border and fields.
        /// </summary>
        Thickness Padding { get; }

        /// <summary>
        /// When true, resizing keeps the screen proportions.
        /// </summary>
        bool MaintainAspectRatio { get; }

        /// <summary>
        /// Usually called after ResetLayout.
        /// </summary>
        void ApplyLayout();

        /// <summary>
        /// The default screen size as defined in the display file.
        /// </summary>
        /// <returns></returns>
        Size DefaultScreenSize();

        /// <summary>
        /// Goes back to the display file defaults.
        /// </summary>
        void ResetLayout();

        /// <summary>
        /// Creates a new <see cref="IFieldLayout"/> instance that responds appropriately to named parameters (layout properties) and
        /// uses the fields ID to lookup the proper values from the property bag.      
        /// </summary>
        /// <param name="field">The field to create a layout for</param>
        /// <param name="propertyBagCallback">A delegate that returns the property bag for this field.</param>
        IFieldLayout CreateFieldLayout(IField field, GetPropertyBagDelegate propertyBagCallback, NotifyPropertyChangedDelegate notifyPropertyChanged);

        /// <summary>
        /// Matches CreateFieldLayout for each field layout.
        /// </summary>
        void ReleaseFieldLayout(IFieldLayout fieldLayout);

    }
}
