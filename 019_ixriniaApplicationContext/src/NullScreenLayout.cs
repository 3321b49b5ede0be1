/*
 * Provides one shared screen layout that does nothing: no padding, a zero default size, and a
 * single shared empty field layout for every field.
 */
namespace ixrinia.ApplicationContext
{
    using ixrinia.Fields;
    using ixrinia.Fields.Interfaces;

    public sealed class NullScreenLayout : IScreenLayout
    {
        public Thickness Padding
        {
            get { return new Thickness(); }
        }

        public bool MaintainAspectRatio
        {
            get { return true; }
        }

        public void ApplyLayout()
        {
        }

        public IFieldLayout CreateFieldLayout(IField field, GetPropertyBagDelegate propertyBagCallback, NotifyPropertyChangedDelegate notifyPropertyChanged)
        {
            // The same instance is returned for every field, so nothing is allocated and releasing
            // it needs no work.
            return NullFieldLayout.Instance;
        }

        public void ReleaseFieldLayout(IFieldLayout fieldLayout)
        {
        }

        public System.Drawing.Size DefaultScreenSize()
        {
            return new System.Drawing.Size(0, 0);
        }

        public void ResetLayout()
        {
        }

        internal static NullScreenLayout Instance { get; } = new NullScreenLayout();
    }
}
