/*
 * Provides one shared field layout whose methods do nothing, for use where a field needs a layout
 * object but no real layout.
 */
namespace ixrinia.ApplicationContext
{
    using ixrinia.Fields.Interfaces;

    public sealed class NullFieldLayout : IFieldLayout
    {
        public void ApplyLayout()
        {
        }

        public void Copy(IFieldLayout fieldLayout)
        {
        }

        public void ResetLayout()
        {
        }

        public static NullFieldLayout Instance { get; } = new NullFieldLayout();
    }
}
