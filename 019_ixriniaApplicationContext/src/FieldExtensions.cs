/*
 * Reports whether a field is monocase: CCSID 930 always counts as monocase, and otherwise the
 * field's FFW IsMonocase flag decides.
 */
using ixrinia.Fields;

namespace ixrinia.ApplicationContext
{
    public static class FieldExtensions
    {
        public static bool IsMonoCase(this IField field)
        {
            if(field.CCSID == 930)
            {
                return true;
            }

            return field.FFW.IsMonocase;
        }
    }
}
