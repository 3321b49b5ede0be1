/*
 * Decides whether a field can be resized: never at column 132 or beyond, otherwise only when its
 * host field type is neither Mixed nor OutputField.
 */
using ixrinia.Objects;
namespace ixrinia.ApplicationContext
{
    internal static class ClassicFieldExtensions
    {
        public static bool IsSizeable(this Field field)
        {
            if (field.Column >= 132)
            {
                return false;
            }

            return field.HostField.Type != FieldType.Mixed && field.HostField.Type != FieldType.OutputField;
        }
    }
}
